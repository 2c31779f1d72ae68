/*
 * Tests the hosting server's side of a control-point town event, of vehicle claims paid in amber
 * with an owner-only map marker, of a claimed vehicle's death and payout, of checked player
 * customisation, and of a four-wheeled vehicle's crash immunity and bail-out. Items registers an
 * item asset and hands the caller's reference list to the asset manager, Hero builds a player
 * entity tied to the site's identity, and the tests then make pools, entities and network objects
 * in that order. Calls from the player reach the server through site.Send, and Peer.Bind gives
 * code-made objects fixed view ids.
 */
using System.Linq;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;
using Xunit;

/// <summary>Town events, vehicle claims and appearance on a hosting server with an admitted player.</summary>
public class EventTests
{
    /// <summary>The asset database's rope and amber, and the script reference list with the map marker prefab.</summary>
    static ItemGeneratorStaticAsset Items(Site site, HackyScriptReferencesList refs, string name = "Rope")
    {
        // A stackable item asset (at most 50 per stack) is registered in the runtime asset
        // database under a GUID built from its name, and only then is the item manager
        // initialised; the amber tests pass "Amber" and the others keep "Rope".
        var rope = ScriptableObject.CreateInstance<ItemGeneratorStaticAsset>();
        rope.name = name;
        rope.DataProvider.MaxStackSize = 50;
        RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "0f1e-" + name, Name = name, Object = rope, Type = rope.GetType() });
        GlobalItemManager.Instance.Initialize();
        new GameObject("Loot").AddComponent<LootCalculator>();
        // The marker prefab goes on the reference list before the list becomes the asset manager's
        // proxy and ResolveProxies runs.
        refs.NetworkedMapMarker = WorldTests.NetworkPrefab<NetworkedMapMarkerServer>("Marker");
        RuntimeAssetManager.Instance.RefListProxy = refs;
        RuntimeAssetManager.Instance.ResolveProxies();
        site.Lobby.Server.Frames(1);
        return rope;
    }

    /// <summary>
    /// Owned gives an object a network view owned by the site's player, entity stats, and an
    /// inventory with a fresh storage config; both the hero and the claimed vehicles are built
    /// through it, so the site's player owns them.
    /// </summary>
    static GameObject Owned(GameObject g, Site site)
    {
        g.AddComponent<HNetworkView>().Owner = site.Player;
        g.AddComponent<EntityStats>();
        g.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
        return g;
    }

    static EntityReferenceCache Hero(Site site)
    {
        // The player entity is built through Site.Inactive with Owned's components plus a
        // reference cache and a stat manager, whose attached identity is the site hand's owner
        // identity: the identity the control event names as winner and the claim tests read as
        // owner.
        var hero = Site.Inactive("Hero", g => Owned(g, site).AddComponent<EntityReferenceCache>().gameObject.AddComponent<PlayerStatManager>()).GetComponent<EntityReferenceCache>();
        hero.PlayerStatManager.AttachedIdentity = site.Hand.OwnerIdentity;
        // Ten slots give room for the event's reward and the amber the claim tests hand over.
        hero.Storage.SetCapacity(10);
        return hero;
    }

    static ControlTownEvent ControlPoint(Site site, ItemGeneratorAsset reward)
    {
        // The container holds two player trackers: the point, which a capturer must stand in, and
        // the area, whose players count as taking part.
        var container = new GameObject("Town").AddComponent<ControlTownEventDataContainer>();
        container.ControlPointCollider = new GameObject("Point").AddComponent<ColliderPlayerTracker>();
        container.EventParticipantColliderPlayerTracker = new GameObject("Area").AddComponent<ColliderPlayerTracker>();
        container.NetworkObjectPrefab = WorldTests.NetworkPrefab<ControlTownEvent>("Control");
        // Live after 1 s; idle time counts from 101 s and must pass 50 s.
        (container.StartDelay, container.ShutdownStartTime, container.ShowdownInactiveRequiredTime, container.CaptureTime) = (1f, 100f, 50f, 30f);
        // One roll, a sibling probability of 1 and a min and max stack of 3 make the reward
        // exactly 3 of the given item, the count the capture case finds in the hero's storage.
        container.RewardLoot = ScriptableObject.CreateInstance<LootTree>();
        container.RewardLoot.Root = new LootTreeNodeRollGroup { RollCount = 1, Children = { new LootTreeNodeItemGenerator { LootResult = reward, MinStack = 3, MaxStack = 3, SiblingProbability = 1f } } };
        // Pools are initialised after the container has its network prefab and before
        // CreateNetworkVersion makes the event from it.
        NetworkObjectPool.Instance.InitializePools(true);
        return (ControlTownEvent)container.CreateNetworkVersion();
    }

    /// <summary>
    /// With playerComes the hero is in the area before Activate; without it nobody takes part, and
    /// the event must end on its own once the idle time has passed.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ControlPointGoesToALonePlayerHoldingItForTheCaptureTimeElseTheEventEndsAfterTheIdleTime(bool playerComes)
    {
        using (var site = new Site())
        {
            var rope = Items(site, ScriptableObject.CreateInstance<HackyScriptReferencesList>());
            var hero = Hero(site);
            var ev = ControlPoint(site, rope);
            var container = (ControlTownEventDataContainer)ev.DataContainer;
            (PlayerIdentity winner, bool done) = (null, false);
            ev.OnCompleted += id => (winner, done) = (id, true);
            if (playerComes) container.EventParticipantColliderPlayerTracker.AddStats(hero);
            ev.Activate();
            Assert.True(MapManagerServer.Instance._markerLookup.ContainsKey(container.MapMarker));
            Assert.Equal(Vector3.one * 40f, container.MapMarker.Scale);
            if (!playerComes)
            {
                // Each pass adds 10 s and then checks done against i == 16, so the event must
                // still be running at 150 s and be over at 160 s: live at 1 s, idle counted from
                // 101 s, 50 s needed, so the limit is crossed at 151 s.
                for (int i = 0; i < 16; i++, Assert.Equal(i == 16, done)) ev.SlowUpdate(10f);
                return;
            }
            Assert.Equal(new[] { hero }, ev.PlayersInEvent);
            // The first 2 s carry the event past its 1 s start delay before the hero steps on the
            // point; 20 s held is short of the 30 s capture time, and 20 + 11 = 31 s passes it.
            ev.SlowUpdate(2f);
            container.ControlPointCollider.AddStats(hero);
            ev.SlowUpdate(20f);
            Assert.Null(winner);
            ev.SlowUpdate(11f);
            Assert.Same(site.Hand.OwnerIdentity, winner);
            Assert.Equal(3, hero.Storage.CountItem(rope));
            Assert.False(MapManagerServer.Instance._markerLookup.ContainsKey(container.MapMarker));
        }
    }

    /// <summary>
    /// The vehicle costs 5 amber to claim: with 5 the claim goes through and leaves none, with 4 it
    /// is refused and all 4 stay with the hero.
    /// </summary>
    [Theory]
    [InlineData(5, true, 0)]
    [InlineData(4, false, 4)]
    public void ClaimingAVehicleTakesItsAmberInsuranceCostAndShowsItsMapMarkerToTheOwnerOnly(int amber, bool claimed, int amberLeft)
    {
        using (var site = new Site())
        {
            var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
            refs.AmberItem = Items(site, refs, "Amber");
            NetworkObjectPool.Instance.InitializePools(true);
            var hero = Hero(site);
            var identity = site.Hand.OwnerIdentity;
            // The session's world player entity is set to the hero, the entity whose storage the
            // claim is charged against.
            identity.ConnectedSession.WorldPlayerEntity = hero;
            hero.Storage.GiveItemServer(GlobalItemManager.Instance.CreateItem(refs.AmberItem, amber));
            var car = Site.Inactive("Car", g =>
            {
                Owned(g, site).AddComponent<Rigidbody>();
                g.AddComponent<VehicleStatManager>().AmberInsuranceCost = 5;
                (g.AddComponent<VehicleOwnership>().VehicleType, g.GetComponent<VehicleOwnership>().MarkerData) = ("Car", new MapMarkerData());
            }).GetComponent<VehicleOwnership>();
            // The car gets fixed view id 50 with its owner kept, and OnNetInstantiate is called by
            // hand once it is bound.
            Peer.Bind(car, 50).OnNetInstantiate();
            site.Send(car, "RPCToggleClaim");
            Assert.Equal(claimed ? identity : null, car.GetOwner());
            // The marker's private network group is looked up by its view's group id; when the
            // group is missing, the == true comparison counts the player as not subscribed.
            var group = HNetworkManager.Instance.GetNetworkGroup(car.MarkerData.NetworkObject.networkView.PrivateGroupId);
            Assert.Equal((claimed, claimed, claimed), (car.StatManager.Owned, car.MarkerData.AuthorisedPlayers.Contains(identity), group?.SubscribedPlayers.Contains(site.Player) == true));
            Assert.Equal(amberLeft, hero.Storage.CountItem(refs.AmberItem));
            Assert.Equal(claimed, VehicleOwnershipManager.Instance.HasClaim(identity));
        }
    }

    /// <summary>
    /// The 5 amber paid for the claim leave the hero; once the vehicle dies, the cache spawned in
    /// its place holds 4.
    /// </summary>
    [Fact]
    public void AClaimedVehicleKilledWithEmptyStorageAndNoCorpseIsDestroyedAndPaysOutItsInsurance()
    {
        using (var site = new Site())
        {
            var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
            refs.AmberItem = Items(site, refs, "Amber");
            // The loot cache prefab, with an inventory of its own, goes on the reference list
            // before the pools are initialised.
            var cache = WorldTests.NetworkPrefab<Rigidbody>("Cache");
            cache.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
            refs.LootCachePrefab = cache.GetComponent<NetworkInstantiateConfig>();
            NetworkObjectPool.Instance.InitializePools(true);
            var hero = Hero(site);
            site.Hand.OwnerIdentity.ConnectedSession.WorldPlayerEntity = hero;
            hero.Storage.GiveItemServer(GlobalItemManager.Instance.CreateItem(refs.AmberItem, 5));
            // A boat with no corpse prefab and nothing in its storage.
            var boat = Site.Inactive("Boat", g =>
            {
                g.AddComponent<HNetworkView>().Owner = site.Player;
                g.AddComponent<EntityStats>();
                g.AddComponent<VehicleInventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
                g.AddComponent<Rigidbody>();
                g.AddComponent<EntityReferenceCache>();
                var seat = new GameObject("Seat");
                seat.transform.parent = g.transform;
                g.AddComponent<VehicleBoat>().DriverSeat = seat.AddComponent<VehiclePassenger>();
                g.AddComponent<VehicleStatManager>().AmberInsuranceCost = 5;
                (g.AddComponent<VehicleOwnership>().VehicleType, g.GetComponent<VehicleOwnership>().MarkerData) = ("Boat", new MapMarkerData());
            }).GetComponent<VehicleOwnership>();
            Peer.Bind(boat, 50).OnNetInstantiate();
            site.Send(boat, "RPCToggleClaim");
            Assert.True(boat.StatManager.Owned);
            // What the vehicle's health raises as it runs out.
            boat.GetComponent<EntityStats>().HandleEvent(new EntityEventDataRaiseEvent { EventType = EEntityEventType.Die });
            // Two server frames are run before the checks; boat == null then uses Unity's object
            // equality, which treats a destroyed object as null.
            site.Lobby.Server.Frames(2);
            Assert.True(boat == null);
            // Inactive objects are searched too, and Single requires exactly one instantiated
            // cache, named with Unity's "(Clone)" suffix.
            var drop = Object.FindObjectsOfType<Inventory>(true).Single(i => i.name == "Cache(Clone)");
            Assert.Equal(4, drop.CountItem(refs.AmberItem));
        }
    }

    /// <summary>
    /// With two hair options and no facial options, hair 1 with beard -1 is stored as sent; hair 2
    /// is out of range and is stored as -1, and hair 0, valid on its own, is stored as -1 too when
    /// beard 0 finds no facial option. Base mesh 0 and beard -1 are expected in every case, and the
    /// manager's Config must equal what the identity stores.
    /// </summary>
    [Theory]
    [InlineData(1, -1, 1)]
    [InlineData(2, -1, -1)]
    [InlineData(0, 0, -1)]
    public void CustomisationFromThePlayerIsCheckedAgainstTheOptionsAndStoredOnTheIdentity(int hair, int beard, int storedHair)
    {
        using (var site = new Site())
        {
            var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
            var look = ScriptableObject.CreateInstance<PlayerCustomisationConfig>();
            (look.HairOptions, look.FacialOptions) = (new SkinnedMeshAttachmentConfiguration[2], new SkinnedMeshAttachmentConfiguration[0]);
            refs.PlayerCustomisationConfig = ScriptableObject.CreateInstance<PlayerCustomisationOptions>();
            refs.PlayerCustomisationConfig.Configs = new[] { look };
            Items(site, refs);
            var hero = Hero(site);
            var manager = Peer.Bind(hero.gameObject.AddComponent<PlayerCustomisationManager>(), 50);
            site.Send(manager, "RPCSyncCustomisation", new PlayerMeshSetup { BaseMeshIndex = 0, HairIndex = hair, BeardIndex = beard });
            var stored = site.Hand.OwnerIdentity.Customisation;
            Assert.Equal((0, storedHair, -1, stored), (stored.BaseMeshIndex, stored.HairIndex, stored.BeardIndex, manager.Config));
        }
    }

    /// <summary>A four-wheeled vehicle with one seat and a crash manager that spawns the given crash body.</summary>
    static VehicleCrashManager Quad(out VehiclePassenger seat, NetworkInstantiateConfig crashBody = null)
    {
        // The seat is held in a local because an out parameter cannot be captured by the lambda,
        // then copied to seat after Site.Inactive returns.
        VehiclePassenger driverSeat = null;
        var crash = Site.Inactive("Quad", g =>
        {
            g.AddComponent<HNetworkView>();
            g.AddComponent<Rigidbody>();
            g.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
            var quad = g.AddComponent<Vehicle4Wheeled>();
            quad.VehicleConfig = ScriptableObject.CreateInstance<VehicleGroundedConfiguration>();
            CustomWheelCollider Wheel() { var w = new GameObject("Wheel").AddComponent<CustomWheelCollider>(); w.transform.parent = g.transform; return w; }
            (quad.WheelFrontLeft, quad.WheelFrontRight, quad.WheelRearLeft, quad.WheelRearRight) = (Wheel(), Wheel(), Wheel(), Wheel());
            driverSeat = quad.DriverSeat = new GameObject("Seat").AddComponent<VehiclePassenger>();
            driverSeat.transform.parent = g.transform;
            g.AddComponent<VehicleCrashManager>().CrashVehicle = crashBody;
        }).GetComponent<VehicleCrashManager>();
        seat = driverSeat;
        // The crash manager is bound to fixed view id 60.
        return Peer.Bind(crash, 60);
    }

    /// <summary>
    /// Immune right after boarding and not 5 s later, so the window ends within 5 s; after the quad
    /// stands empty for 5 s, boarding again must open a new one.
    /// </summary>
    [Fact]
    public void ARiderBoardingAVehicleEveryoneHasLeftGetsANewCrashImmunityWindow()
    {
        using (var world = new Survival())
        {
            var motor = world.Entity(world.Join()).Motor;
            var crash = Quad(out var seat);
            // The seat reserved, then entered, as the vehicle's use and the rider's EnterVehicle call do.
            void Board() { seat.SetPassenger(motor.gameObject); seat.EnterVehicle(motor); }
            // Ten frames of 0.1 s make up each second.
            void Seconds(int s) { for (int i = 0; i < s * 10; i++) EngineLoop.RunFrame(0.1f); }

            Board();
            Assert.True(crash.IsImmune());
            Seconds(5);
            Assert.False(crash.IsImmune());
            // The only rider leaves; the empty quad is boarded again later.
            seat.ExitVehicle(motor, Vector3.zero, Survival.SpawnPoint);
            Seconds(5);
            Board();
            Assert.True(crash.IsImmune());
        }
    }

    [Fact]
    public void ARiderWhoBailsSitsInACrashBodyThatIsNotEmpty()
    {
        using (var world = new Survival())
        {
            var motor = world.Entity(world.Join()).Motor;
            var body = WorldTests.NetworkPrefab<Rigidbody>("CrashBody");
            body.AddComponent<CrashVehicle>().VehicleSeat = body.AddComponent<VehiclePassenger>();
            // The crash body is pooled on the server, and the pools are initialised after that
            // flag is set and before the quad is made.
            body.GetComponent<NetworkInstantiateConfig>().PoolServer = true;
            NetworkObjectPool.Instance.InitializePools(true);
            var quad = Quad(out var seat, body.GetComponent<NetworkInstantiateConfig>());
            seat.SetPassenger(motor.gameObject);
            seat.EnterVehicle(motor);

            // Bailing must leave exactly one crash vehicle, with the rider as its driver and not
            // counted as empty.
            quad.BailCrash(motor.gameObject);
            IVehicle crash = Object.FindObjectsOfType<CrashVehicle>().Single();
            Assert.Same(motor.gameObject, crash.GetDriver());
            Assert.False(crash.IsEmpty());
        }
    }
}
