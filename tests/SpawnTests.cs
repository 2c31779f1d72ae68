using System;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>
/// A hosting server with what the level would hold for spawning: the survival game mode, the player entity
/// prefab that the reference list names, and one random spawn point. Players join through to the end of the
/// structure sync, after which the game mode spawns them.
/// </summary>
public sealed class Survival : IDisposable
{
    public readonly Lobby Lobby;
    public static readonly Vector3 SpawnPoint = new Vector3(30, 4, 30);

    public Survival(params string[] commands)
    {
        Lobby = new Lobby(true, commands);
        Peer.Bind(Site.Inactive("Construction", go => go.AddComponent<ConstructionManager>().MagicalAnchorRaycastCollider = go.AddComponent<BoxCollider>()).GetComponent<ConstructionManager>(), 4);
        new GameObject("Tracker").AddComponent<EntityTracker>();
        var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
        refs.PlayerEntity = PlayerPrefab();
        // The stat keys that death and respawn read.
        var keys = refs.EntityEffectDatabase = ScriptableObject.CreateInstance<EntityFluidEffectKeyDatabase>();
        (keys.Health, keys.Pace, keys.Speed) = (Key(), Key(), Key());
        refs.NetworkedMapMarker = WorldTests.NetworkPrefab<NetworkedMapMarkerServer>("Marker");
        var mode = ScriptableObject.CreateInstance<GameModeSurvivalConfiguration>();
        mode.SleeperPrefab = new GameObject("Sleeper").AddComponent<SleeperServer>();
        mode.SleeperPrefab.OfflinePlayerStats = mode.SleeperPrefab.gameObject.AddComponent<EntityStats>();
        refs.DefaultConfiguration = mode;
        RuntimeAssetManager.Instance.RefListProxy = refs;
        RuntimeAssetManager.Instance.ResolveProxies();
        NetworkObjectPool.Instance.InitializePools(true);
        new GameObject("Level").AddComponent<LevelRootRegister>();
        Assert.True(Lobby.Game.CheckGameMode());
        new GameObject("Spawn").AddComponent<PlayerSpawnPoint>().transform.position = SpawnPoint;
        // The level's spawn manager: a scene object with a fixed view id, its client half on the client prefab.
        var client = new GameObject("SpawnManagerClient");
        client.SetActive(false);
        client.AddComponent<PlayerSpawnManagerClient>();
        Site.Inactive("SpawnManager", go =>
        {
            var view = go.AddComponent<AssignManualView>();
            (view.ID, view.ServerPrefab, view.ClientPrefab) = (3, go, client);
            go.AddComponent<PlayerSpawnManager>();
        }).GetComponent<AssignManualView>().Setup();
        Lobby.MarkHosting();
        Lobby.Server.Frames(1);
    }

    static EntityFluidEffectKey Key() => ScriptableObject.CreateInstance<EntityFluidEffectKey>();

    /// <summary>The player entity as its prefab holds it.</summary>
    static NetworkInstantiateConfig PlayerPrefab()
    {
        var prefab = new GameObject("PlayerEntity");
        prefab.SetActive(false);
        prefab.AddComponent<HNetworkView>();
        var config = prefab.AddComponent<NetworkInstantiateConfig>();
        (config.PoolServer, config.InitialPoolServer) = (true, 2);
        prefab.AddComponent<EntityReferenceCache>();
        prefab.AddComponent<EntityStats>();
        prefab.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
        prefab.AddComponent<CharacterMotorSimple>();
        prefab.AddComponent<NetworkEntityManagerBase>();
        prefab.AddComponent<EquippedHandlerServer>();
        prefab.AddComponent<WorldItemInteractServer>();
        prefab.AddComponent<PlayerStatManager>();
        prefab.AddComponent<MemoryObjectPlayer>();
        prefab.AddComponent<PlayerCustomisationManager>();
        NetworkObjectPool.Instance.NetworkPrefabObjects.Add(config);
        return config;
    }

    /// <summary>Admitted, then the client reports its structures built, as it does before asking to spawn.</summary>
    public NetworkPlayer Join(ulong steamId = Lobby.Bob)
    {
        var player = Lobby.Admitted(steamId);
        Peer.Send(player, ConstructionManager.Instance, "StructureBuildCompleted");
        Lobby.Server.Frames(3);
        return player;
    }

    public EntityReferenceCache Entity(NetworkPlayer player) => Lobby.Game.GetSession(player).WorldPlayerEntity;

    public void Dispose() => Lobby.Dispose();
}

public class SpawnTests
{
    [Fact]
    public void JoinSpawnsTheEntityKillIsADeathForTheGameModeAndTheSpawnWindowRespawnsIt()
    {
        using (var world = new Survival())
        {
            var player = world.Join();
            var entity = world.Entity(player);
            var identity = world.Lobby.Game.GetIdentity(player);
            Assert.Equal(Survival.SpawnPoint, entity.transform.position);
            Assert.Same(identity, entity.PlayerStatManager.AttachedIdentity);
            Assert.Equal(player, entity.networkView.owner);

            // What the client's kill command sends.
            Peer.Send(player, world.Lobby.Game, "KillPlayer");
            world.Lobby.Server.Frames(10);
            Assert.True(world.Lobby.Game.GameMode.IsDead(identity));
            Assert.True(entity.transform.position.y < -1000f);
            // What the spawn manager sent to the player: the window opens after the respawn time.
            var sent = Network.GetPeer(player.id).sent;
            Assert.Empty(Peer.Sent(sent, PlayerSpawnManager.Instance, "RPCOpenSpawnWindow"));
            // Past the respawn time, then one real second for the load balancer to tick the game mode.
            world.Lobby.Server.Frames(200);
            System.Threading.Thread.Sleep(1100);
            world.Lobby.Server.Frames(2);
            Assert.Single(Peer.Sent(sent, PlayerSpawnManager.Instance, "RPCOpenSpawnWindow"));

            // The spawn window's random spawn choice.
            Peer.Send(player, PlayerSpawnManager.Instance, "RPCSpawnOption", 0);
            Assert.Same(entity, world.Entity(player));
            Assert.False(world.Lobby.Game.GameMode.IsDead(identity));
            Assert.Equal(Survival.SpawnPoint, entity.transform.position);
            Assert.Equal(1, entity.PlayerStatManager.LifeIndex);
        }
    }

    [Fact]
    public void AfkManagerKicksASpawnedNonAdminAfterTheAfkKickTime()
    {
        using (var world = new Survival("afkkicktime 60", $"addadmin {Lobby.Bob + 8}"))
        {
            var idle = world.Join();
            var admin = world.Join(Lobby.Bob + 8);
            Time.maximumDeltaTime = 10f;
            for (int i = 0; i < 5; i++) EngineLoop.RunFrame(10f);
            Assert.True(idle.isConnected);
            for (int i = 0; i < 3; i++) EngineLoop.RunFrame(10f);
            world.Lobby.Server.Frames(30);

            Assert.Contains("Kicking player Bob for AFK", world.Lobby.Server.Log);
            Assert.False(idle.isConnected);
            Assert.True(admin.isConnected);
        }
    }

    /// <summary>The equipped slot in a stored player state: flag, position while alive, rotation, items, slot.</summary>
    static int StoredSlot(PlayerIdentity identity)
    {
        var state = new BitStream(identity.PlayerStateByes, false);
        if (!state.ReadBoolean()) state.ReadVector3();
        state.ReadQuaternion();
        var items = new GameObject("Read").AddComponent<Inventory>();
        items.StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
        items.ReadItemsFromStream(state);
        return state.ReadInt32();
    }

    [Fact]
    public void ASleeperKilledWhileItsPlayerIsAwayKeepsTheEquippedSlotInTheStoredState()
    {
        using (var world = new Survival("combatlogtimeout 1"))
        {
            // The sleeper prefab the survival mode names: its own stats, and the player's offline stats and inventory.
            var mode = (GameModeSurvivalConfiguration)world.Lobby.Game.GameMode.GetConfiguration();
            var prefab = WorldTests.NetworkPrefab<EntityStats>("Sleeper");
            prefab.GetComponent<NetworkInstantiateConfig>().PoolServer = true;
            var sleeper = prefab.AddComponent<SleeperServer>();
            var offline = new GameObject("Offline");
            offline.transform.SetParent(prefab.transform);
            sleeper.OfflinePlayerStats = offline.AddComponent<EntityStats>();
            sleeper.OfflinePlayerInventory = prefab.AddComponent<Inventory>();
            sleeper.OfflinePlayerInventory.StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
            var water = RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.WaterLevel = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            var builder = ScriptableObject.CreateInstance<EntityStatsBuilder>();
            builder.StatDefinitions.Add(new EntityStatsBuilder.StandardStatDefinition { Effect = new StandardEntityFluidEffect(0f, 0f) { EffectKey = water } });
            sleeper.OfflinePlayerStats.Builders = new System.Collections.Generic.List<EntityStatsBuilder> { builder };
            // Set as the asset holds it; its Awake caches the sleeper's network config.
            mode.SleeperPrefab = sleeper;
            EngineLoop.CallMessage(mode, "Awake");
            NetworkObjectPool.Instance.InitializePools(true);

            var player = world.Join();
            var identity = world.Lobby.Game.GetIdentity(player);
            // Past the combat-log time the body becomes a sleeper.
            Network.CloseConnection(player, true);
            world.Lobby.Server.Frames(30);
            Assert.NotNull(identity.Sleeper);
            int slot = StoredSlot(identity);

            // The sleeper's stats publish its death.
            identity.Sleeper._sleeperStats.HandleEvent(new EntityEventDataRaiseEvent { EventType = EEntityEventType.Die }, EntityEffectSourceData.None);
            Assert.Null(identity.Sleeper);
            Assert.Equal(slot, StoredSlot(identity));
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TeleportRequestsMovePlayersOnlyForAnAdmin(bool admin)
    {
        using (var world = new Survival(Lobby.AdminIf(admin)))
        {
            var bob = world.Join();
            var moved = world.Join(Lobby.Bob + 1);
            var target = world.Join(Lobby.Bob + 2);
            var there = new Vector3(90, 5, 90);
            world.Entity(target).transform.position = there;

            // What the client's teleport command sends: another player to a third, then the sender to a position.
            Peer.Send(bob, world.Lobby.Game, "TeleportPlayer", $"{Lobby.Bob + 1}", $"{Lobby.Bob + 2}");
            Assert.Equal(admin ? there : Survival.SpawnPoint, world.Entity(moved).transform.position);
            Peer.Send(bob, world.Lobby.Game, "TeleportPlayerToPosition", new Vector3(7, 8, 9));
            Assert.Equal(admin ? new Vector3(7, 8, 9) : Survival.SpawnPoint, world.Entity(bob).transform.position);
            Assert.Equal(there, world.Entity(target).transform.position);
        }
    }
}
