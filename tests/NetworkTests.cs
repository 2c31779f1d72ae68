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
    public readonly HeadlessServer Server = new HeadlessServer();
    public readonly ItemGeneratorStaticAsset Rope;

    public ItemWorld()
    {
        Server.Frames(1);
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

    public void Host(params Inventory[] storages)
    {
        foreach (var storage in storages) storage.gameObject.SetActive(true);
        Network.InitializeServer(10, 12871);
        foreach (var storage in storages) storage.SetCapacity(10);
    }

    public ItemObject Stack(Inventory storage, int slot, int size)
    {
        var item = GlobalItemManager.Instance.CreateItem(Rope, size);
        storage.SetSlot(slot, item);
        return item;
    }

    public static int[] Stacks(Inventory storage) =>
        Enumerable.Range(0, storage.Capacity).Select(storage.GetSlot).Where(i => i != null).Select(i => i.StackSize).OrderByDescending(s => s).ToArray();

    public void Dispose()
    {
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
            world.Stack(storage, 0, 9);

            // What Inventory.SplitSlot sends from a client.
            storage.RPC("RPCSplitSlot", RPCMode.Server, (ushort)0);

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

            Assert.Contains("Set crpcl to 1", world.Server.Run("crpcl 1"));
            Move(target, source, 0, 2);
            world.Server.Frames(201);
            string dump = world.Server.Log.Last(l => l.StartsWith("RPC dump:"));
            Assert.Contains("S 10 RPCMoveItem", dump);
            Assert.Contains("IR#", dump);

            world.Server.Run("crpcl 0");
            int before = world.Server.Log.Count(l => l.StartsWith("RPC dump:"));
            Move(target, source, 1, 3);
            world.Server.Frames(201);
            Assert.Equal(before, world.Server.Log.Count(l => l.StartsWith("RPC dump:")));
        }
    }

    /// <summary>What Inventory.MoveItem sends from a client.</summary>
    internal static void Move(Inventory target, Inventory source, int sourceSlot, int targetSlot)
    {
        var lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
        lease.Stream.Write(source.networkView.viewID);
        lease.Stream.Write(targetSlot);
        lease.Stream.Write(sourceSlot);
        target.RPCS("RPCMoveItem", RPCMode.Server, true, lease);
    }

    [Fact]
    public void StakeFuelChangeKeepsOnlyTheLatestBufferedStateRpc()
    {
        using (var world = new ItemWorld())
        {
            var storage = world.Stake(10);
            world.Host(storage);

            world.Stack(storage, 0, 5);
            world.Server.Frames(2);
            storage.SetSlot(0, null);
            world.Server.Frames(2);

            var buffered = storage.networkView.BufferedRPCs;
            Assert.Single(buffered);
            Assert.Equal("UpdateStateClient", buffered[0].RPCName);
        }
    }
}
