/*
 * Builds a reusable item world and tests networking on a headless server. The tests cover RPCs
 * carried from a client into inventories, the RPC dump command, how RPCs to players are framed and
 * replayed, buffered state RPCs, per-frame stream leases, pooled network objects, admin-only
 * profiler logging, cull-cell subscriptions and proxy movement history. ItemWorld is used in a
 * fixed order: Storage or Stake creates inactive objects, Host activates them and starts the uLink
 * server, Owner connects a player that owns them, and Stack fills slots. Peer.Send delivers a
 * named RPC to a target as if sent by the given player, so assertions can follow the call
 * directly.
 */
using System;
using System.Linq;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>
/// The headless server with uLink in the server state, storages bound to fixed view ids the way
/// scene objects are (AssignManualView, set up by GameManager's server-initialized callback), and
/// one stackable item generator registered in the asset database.
/// </summary>
public sealed class ItemWorld : IDisposable
{
    /// <summary>
    /// Created with the world, so every ItemWorld owns its server and disposes of it.
    /// </summary>
    public readonly HeadlessServer Server = new HeadlessServer();
    public readonly ItemGeneratorStaticAsset Rope;

    public ItemWorld()
    {
        Server.Frames(1);
        // A stackable generator capped at 50 per stack and registered by guid; the item manager is
        // initialized only after that record exists.
        Rope = ScriptableObject.CreateInstance<ItemGeneratorStaticAsset>();
        Rope.name = "Rope";
        Rope.DataProvider.NameKey = "Items/Rope";
        Rope.DataProvider.MaxStackSize = 50;
        RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "0f1e-rope", Name = "Rope", Object = Rope, Type = Rope.GetType() });
        GlobalItemManager.Instance.Initialize();
        // The level's script reference list, resolved as level loading does.
        RuntimeAssetManager.Instance.RefListProxy = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
        RuntimeAssetManager.Instance.ResolveProxies();
    }

    /// <summary>An inactive storage object; Host activates it.</summary>
    public Inventory Storage(int viewId)
    {
        // The object starts inactive so that Unity defers Awake of AssignManualView and Inventory
        // until Host activates it, by which time the view id, server prefab and storage config are
        // set.
        var go = new GameObject("Storage" + viewId);
        go.SetActive(false);
        var manual = go.AddComponent<AssignManualView>();
        manual.ID = viewId;
        manual.ServerPrefab = go;
        var storage = go.AddComponent<Inventory>();
        storage.StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
        return storage;
    }

    /// <summary>An ownership stake as its prefab has it: storage (slot 0 is fuel), map marker, stake.</summary>
    public Inventory Stake(int viewId)
    {
        var storage = Storage(viewId);
        storage.gameObject.AddComponent<MapMarkerObject>();
        storage.gameObject.AddComponent<OwnershipStakeServer>();
        return storage;
    }

    /// <summary>
    /// Storages are activated before the server starts, so their manual views are live when the
    /// server-initialized callback binds them; capacity is set afterwards, 10 slots each.
    /// </summary>
    public void Host(params Inventory[] storages)
    {
        foreach (var storage in storages) storage.gameObject.SetActive(true);
        Network.InitializeServer(10, 12871);
        foreach (var storage in storages) storage.SetCapacity(10);
    }

    /// <summary>A joined player with a living entity, owning the storages as a client owns its own inventories.</summary>
    public NetworkPlayer Owner(params Inventory[] storages)
    {
        var player = Server.Connect();
        // localData holds the player's object, with a stat manager on it as its entity.
        player.localData = new GameObject("Player", typeof(PlayerStatManager));
        // Owning each view lets RPCs from this player on these storages arrive from the owner.
        foreach (var storage in storages) storage.networkView.Owner = player;
        return player;
    }

    public ItemObject Stack(Inventory storage, int slot, int size)
    {
        var item = GlobalItemManager.Instance.CreateItem(Rope, size);
        storage.SetSlot(slot, item);
        return item;
    }

    /// <summary>
    /// Sizes of the filled slots, largest first, with empty slots skipped: slots holding 4, nothing
    /// and 5 give {5, 4}.
    /// </summary>
    public static int[] Stacks(Inventory storage) =>
        Enumerable.Range(0, storage.Capacity).Select(storage.GetSlot).Where(i => i != null).Select(i => i.StackSize).OrderByDescending(s => s).ToArray();

    public void Dispose()
    {
        // Disconnects only if a uLink server was started, as Host does, then disposes of the
        // server that every world owns.
        if (Network.isServer) Network.Disconnect();
        Server.Dispose();
    }
}

public class NetworkTests
{
    [Fact]
    public void SplitSlotRpcSentToServerSplitsTheStack()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Storage(10);
            world.Host(storage);
            // A stack of 9 in slot 0; the split leaves 5 in one slot and 4 in another, which
            // Stacks reports as {5, 4}.
            world.Stack(storage, 0, 9);

            // What Inventory.SplitSlot sends from a client.
            Peer.Send(world.Owner(storage), storage, "RPCSplitSlot", (ushort)0);

            Assert.Equal(new[] { 5, 4 }, ItemWorld.Stacks(storage));
        }
    }

    [Fact]
    public void CrpclDumpsServerRpcsAndItemRemovalsOnTheTenSecondFlush()
    {
        using (var world = new ItemWorld())
        {
            var target = world.Storage(10);
            var source = world.Storage(11);
            world.Host(target, source);
            world.Stack(source, 0, 3);
            world.Stack(source, 1, 3);

            // What Inventory.MoveItem sends, through the send path the dump logs.
            void Move(int sourceSlot, int targetSlot)
            {
                // A non-buffered lease is filled in the RPC's argument order: source view id,
                // target slot, source slot, the same order the static Move below passes.
                var lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
                lease.Stream.Write(source.networkView.viewID);
                lease.Stream.Write(targetSlot);
                lease.Stream.Write(sourceSlot);
                target.RPCS("RPCMoveItem", RPCMode.Server, true, lease);
            }
            // With crpcl set to 1 the server collects RPCs and item removals and logs them as one
            // "RPC dump:" line at each flush.
            Assert.Contains("Set crpcl to 1", world.Server.Run("crpcl 1"));
            Move(0, 2);
            // 201 frames carry the clock past the flush; the dump names the receiving view 10,
            // which is the target storage, and marks removals with IR#.
            world.Server.Frames(201);
            string dump = world.Server.Log.Last(l => l.StartsWith("RPC dump:"));
            Assert.Contains("S 10 RPCMoveItem", dump);
            Assert.Contains("IR#", dump);

            world.Server.Run("crpcl 0");
            // After "crpcl 0" the number of dump lines stays the same through a full flush, so
            // nothing new was dumped.
            int before = world.Server.Log.Count(l => l.StartsWith("RPC dump:"));
            Move(1, 3);
            world.Server.Frames(201);
            Assert.Equal(before, world.Server.Log.Count(l => l.StartsWith("RPC dump:")));
        }
    }

    /// <summary>What Inventory.MoveItem sends from a client.</summary>
    internal static void Move(NetworkPlayer from, Inventory target, Inventory source, int sourceSlot, int targetSlot) =>
        Peer.Send(from, target, "RPCMoveItem", source.networkView.viewID, targetSlot, sourceSlot);

    [Fact]
    public void RpcForAPlayerIsHandedToULinkFramedWithItsReliabilityAndReachesTheSameRpcFromThatPlayer()
    {
        using (var lobby = new Lobby(true, Lobby.AdminIf(true)))
        {
            lobby.MarkHosting();
            var player = lobby.Admitted();
            var console = ConsoleManager.Instance;
            var sent = Network.GetPeer(player.id).sent;
            int before = sent.Count;

            // Sending to a player does not run the command here: friendly fire keeps its value
            // until the captured frames are replayed.
            console.RPC("RCON", player, "maxping 250");
            console.UnreliableRPC("RCON", player, "friendlyfire 0");
            Assert.True(lobby.Game.ServerConfig.FriendlyFire);
            var frames = sent.Skip(before).ToList();
            // The reliable call produces a frame marked reliable and the unreliable call one
            // marked unreliable, in the order sent.
            Assert.Equal(new[] { true, false }, frames.Select(f => f.isReliable));

            // Each captured frame is fed back as if received from that player, which runs both
            // commands under that player's admin rights and logs the RCON line.
            foreach (var (frame, _) in frames) lobby.Game.BypassRPCReceived(new BitStream(frame, false), player);
            Assert.Equal(250, lobby.Game.ServerConfig.MaxPing);
            Assert.False(lobby.Game.ServerConfig.FriendlyFire);
            Assert.Contains($"RCON EXECUTE Bob({Lobby.Bob}): maxping 250", lobby.Server.Log);
        }
    }

    [Fact]
    public void StakeFuelChangeKeepsOnlyTheLatestBufferedStateRpc()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Stake(10);
            world.Host(storage);

            world.Stack(storage, 0, 5);
            // Each change gets two frames for the stake to send its state; only the newest
            // UpdateStateClient stays buffered, so after filling and then emptying slot 0 exactly
            // one entry is left.
            world.Server.Frames(2);
            storage.SetSlot(0, null);
            world.Server.Frames(2);

            var buffered = storage.networkView.BufferedRPCs;
            Assert.Single(buffered);
            Assert.Equal("UpdateStateClient", buffered[0].RPCName);
        }
    }
}

public class NetworkPoolTests
{
    [Fact]
    public void FrameLeasePoolHandsOutTheSameStreamsEveryFrame()
    {
        using (var server = new HeadlessServer())
        {
            var pool = HNetworkManager.Instance.BitStreamPool;
            // Each frame end returns all frame leases to the pool, so the next frame's 500
            // requests get the same streams in the same order.
            server.Game.ReportFrameEnded();
            var first = Enumerable.Range(0, 500).Select(_ => pool.GetFrameLease()).ToList();
            server.Game.ReportFrameEnded();
            var second = Enumerable.Range(0, 500).Select(_ => pool.GetFrameLease()).ToList();
            Assert.True(first.SequenceEqual(second));
        }
    }

    [Fact]
    public void PooledPrefabRoutesRpcsAndIsReusedAfterNetDestroy()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                server.Frames(1);
                Network.InitializeServer(10, 12871);
                var prefab = new GameObject("Crate");
                prefab.AddComponent<HNetworkView>();
                var config = prefab.AddComponent<NetworkInstantiateConfig>();
                config.PoolServer = true;
                // One pooled instance is created up front, so the first NetInstantiate takes it
                // and the second gets it back after NetDestroy.
                config.InitialPoolServer = 1;
                prefab.AddComponent<BasicPositionSync>();
                NetworkObjectPool.Instance.NetworkPrefabObjects.Add(config);
                NetworkObjectPool.Instance.InitializePools(true);

                var manager = HNetworkManager.Instance;
                var first = manager.NetInstantiate(config, new Vector3(1, 0, 0), Quaternion.identity).GetComponent<HNetworkView>();
                var sync = first.GetComponent<BasicPositionSync>();
                // What FixedUpdate sends from the server.
                Peer.Send(NetworkPlayer.server, sync, "SyncPos", new Vector3(2, 0, 0), Quaternion.identity, Vector3.one);
                Assert.Equal(2f, first.transform.position.x);
                Peer.Send(NetworkPlayer.server, sync, "SyncPos", new Vector3(3, 0, 0), Quaternion.identity, Vector3.one * 2);
                Assert.Equal(new Vector3(3, 0, 0), first.transform.position);
                Assert.Equal(Vector3.one * 2, first.transform.localScale);

                // NetDestroy on a pooled object deactivates it and releases its view id instead of
                // destroying it.
                manager.NetDestroy(first);
                Assert.False(first.gameObject.activeSelf);
                Assert.True(first.viewID.isUnassigned);

                // The same instance comes back active at the new position, with a view id that
                // FindView resolves, in the global group.
                var second = manager.NetInstantiate(config, new Vector3(7, 0, 0), Quaternion.identity).GetComponent<HNetworkView>();
                Assert.Same(first, second);
                Assert.True(second.gameObject.activeSelf);
                Assert.Equal(7f, second.transform.position.x);
                Assert.Same(second, manager.FindView(second.viewID));
                Assert.Equal(HNetworkManager.GLOBAL_GROUP, second.GroupId);
            }
            finally { Network.Disconnect(); }
        }
    }
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void NetworkProfilerTakesOnlyAdminSubscribers(bool admin)
    {
        using (var lobby = new Lobby(true, Lobby.AdminIf(admin)))
        {
            lobby.MarkHosting();
            var info = new NetworkMessageInfo(lobby.Admitted());
            // Binds the profiler to view id 20 so RPCs can be routed to it.
            var profiler = Peer.Bind(HNetworkProfiler.Instance, 20);
            int start = lobby.Server.Log.Count;
            Peer.Send(info.sender, profiler, "RequestLogging");
            // Only an admin sender becomes the logging target; for anyone else the target stays
            // unassigned and neither log line appears.
            Assert.Equal(admin ? info.sender : NetworkPlayer.unassigned, profiler.LoggingTarget);
            Peer.Send(info.sender, profiler, "StopLogging");
            var logged = lobby.Server.Log.Skip(start).ToList();
            Assert.Equal(admin, logged.Contains("Logging enabled"));
            Assert.Equal(admin, logged.Contains("Logging disabled"));
        }
    }
    [Fact]
    public void PlayerCellTrackerJoinsTheFiveByFiveCellsAroundAndLeavesThemAfterMoving()
    {
        using (var lobby = new Lobby())
        {
            var player = lobby.Connect();
            var body = new GameObject("Body");
            var view = body.AddComponent<HNetworkView>();
            view.ViewID = new HNetworkViewID(900);
            view.Owner = player;
            var tracker = body.AddComponent<NetworkCullCellTrackerPlayerOwned>();
            // A zero cooldown lets the tracker change cells without waiting.
            tracker.CellCooldownPeriod = 0;
            var grid = NetworkCullManager.Instance.Grid;
            int home = grid.GetCell(new Vector3(100, 0, 100));
            body.transform.position = new Vector3(100, 0, 100);

            // One SlowUpdate picks the cell for the body's position, and the frames let the
            // subscription changes reach the player's data.
            tracker.SlowUpdate(0);
            lobby.Server.Frames(30);
            var data = HNetworkManager.Instance.GetPlayerData(player);
            // The 25 cells around it, beside the scene's group 0 that every player holds.
            var joined = data.FullSubscriptions.Concat(data.PartialSubscriptions).Where(c => c != 0).OrderBy(c => c).ToArray();
            Assert.Equal(25, joined.Length);
            // The lowest and highest of the 25 cell ids are the corners at offsets (-2,-2) and
            // (2,2) from the home cell, and the view's group becomes the home cell.
            Assert.Equal(home + grid.GetOffset(-2, -2), joined.First());
            Assert.Equal(home + grid.GetOffset(2, 2), joined.Last());
            Assert.Equal(home, view.GroupId);

            body.transform.position = new Vector3(5000, 0, 5000);
            tracker.SlowUpdate(0);
            // After the far move the old home cell is gone and the count is again 25 cells plus
            // group 0, 26 in all.
            lobby.Server.Frames(60);
            Assert.DoesNotContain(home, data.FullSubscriptions.Concat(data.PartialSubscriptions));
            Assert.Equal(26, data.FullSubscriptions.Count + data.PartialSubscriptions.Count);
        }
    }
    [Fact]
    public void ProxyHistoryClearedAtSpawnHasNoSnapshotBeforeTheFirstOneReceived()
    {
        var history = new HistoryBufferNonSeq<NetMovementProxyState>();
        // Clear is the reset done at spawn; GetForSave then adds the single snapshot at time 100.
        history.Clear();
        history.GetForSave(100).Position = new Vector3(5, 0, 5);

        // 99.5 is earlier than the only snapshot, so the search fails, gives no lower snapshot and
        // gives the snapshot at 100 as the upper one.
        Assert.False(history.FindTime(99.5, out var upper, out var lower));
        Assert.Null(lower);
        Assert.Equal(100, upper.Time);
    }
}
