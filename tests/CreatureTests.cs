using System.Linq;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;
using Xunit;

/// <summary>
/// Server-side jobs that run on objects built in code: gathering, vehicles, AI creatures and
/// spawning. Events reach the game as the entity's stats publish them.
/// </summary>
public class CreatureTests
{
    /// <summary>A loot tree that rolls one rope per roll, and the loot calculator that rolls it.</summary>
    static LootTree OneRope(ItemWorld world)
    {
        new GameObject("Loot").AddComponent<LootCalculator>();
        world.Server.Frames(1);
        var tree = ScriptableObject.CreateInstance<LootTree>();
        tree.Root = new LootTreeNodeRollGroup { RollCount = 1, RollWithoutReplacement = true, Children = { new LootTreeNodeItemGenerator { LootResult = world.Rope, MinStack = 1, MaxStack = 1, SiblingProbability = 1f } } };
        tree.Root.Validate();
        return tree;
    }

    static void Publish(EntityStats stats, EEntityEventType type, EntityEffectSourceData source) =>
        stats.HandleEvent(new EntityEventDataRaiseEvent { EventType = type }, source);

    static int Count(Inventory storage) =>
        Enumerable.Range(0, storage.Capacity).Select(storage.GetSlot).Where(i => i != null).Sum(i => i.StackSize);

    #region Gathering

    [Fact]
    public void MiningRollsLootPerMineHealthAndCarriesTheRestIntoTheMinersInventory()
    {
        using (var world = new ItemWorld())
        {
            var miner = world.Storage(10);
            world.Host(miner);
            var node = new GameObject("Rock");
            var stats = node.AddComponent<EntityStats>();
            var resource = node.AddComponent<ResourceNode>();
            resource.LootConfig = OneRope(world);
            world.Server.Frames(1);

            var hit = new EntityEffectSourceData { EntitySource = miner.gameObject, Location = Vector3.one, Value = -250f };
            Publish(stats, EEntityEventType.Mined, hit);
            Assert.Equal(2, Count(miner));
            // 50 of the first hit carried over: 60 more makes the third roll.
            hit.Value = -60f;
            Publish(stats, EEntityEventType.Mined, hit);
            Assert.Equal(3, Count(miner));
        }
    }

    /// <summary>The network prefab that dropped items are spawned as, as the level's reference list names it.</summary>
    static void WorldItemPrefab()
    {
        var prefab = new GameObject("WorldItem");
        prefab.SetActive(false);
        prefab.AddComponent<HNetworkView>();
        var config = prefab.AddComponent<NetworkInstantiateConfig>();
        prefab.AddComponent<Inventory>().StorageConfig = ScriptableObject.CreateInstance<StorageConfig>();
        NetworkObjectPool.Instance.NetworkPrefabObjects.Add(config);
        NetworkObjectPool.Instance.InitializePools(true);
        RuntimeAssetManager.Instance.RefList.WorldItemPrefab = config;
    }

    [Theory]
    [InlineData(3f, false, 1)]    // the feller stands by the tree: the log goes into their inventory
    [InlineData(40f, false, 0)]   // felled from afar: the log drops at the tree
    [InlineData(40f, true, 1)]    // the source forces collection
    public void FellingRollsOnceAndCollectsOnlyNearTheNodeOrWhenForced(float distance, bool force, int collected)
    {
        using (var world = new ItemWorld())
        {
            var feller = world.Storage(10);
            world.Host(feller);
            WorldItemPrefab();
            feller.transform.position = new Vector3(distance, 0f, 0f);
            var tree = new GameObject("Tree");
            var stats = tree.AddComponent<EntityStats>();
            tree.AddComponent<ResourceNodeOneRoll>().LootConfig = OneRope(world);

            Publish(stats, EEntityEventType.Die, new EntityEffectSourceData { EntitySource = feller.gameObject, Location = Vector3.up, ForceAutoCollect = force });

            Assert.Equal(collected, Count(feller));
            Assert.Equal(1 - collected, Object.FindObjectsOfType<Inventory>(true).Count(i => i != feller && Count(i) == 1));
        }
    }

    #endregion

    #region AI creatures

    /// <summary>A ground creature with the given intention mapping and the view and waypoint movement its prefab walks
    /// with, brought to life as the network brings it.</summary>
    static AIEntity GroundCreature<TMapping>(HeadlessServer server) where TMapping : Component
    {
        server.Frames(1);
        var creature = new GameObject("Creature");
        creature.SetActive(false);
        creature.AddComponent<HNetworkView>();
        creature.AddComponent<MemoryObject>();
        creature.AddComponent<AIPerception>();
        creature.AddComponent<NetMovementDeterministicWaypointServer>();
        creature.AddComponent<AIControlAdapterGroundMovement>();
        creature.AddComponent<TMapping>();
        var entity = creature.AddComponent<AIEntity>();
        creature.SetActive(true);
        creature.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        return entity;
    }

    static object Read(System.Type type, object owner, string field) =>
        type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);

    static object CurrentIntention(AIEntity entity) => Read(typeof(AIEntity), entity, "CurrentIntention");

    [Fact]
    public void GroundCreatureExploresThroughTheNavigateActionWhenItsHighestPriorityIsExplore()
    {
        using (var server = new HeadlessServer())
        {
            var entity = GroundCreature<AIActionMappingGroundCreatureHostile>(server);

            // Both loops start within two seconds; explore (0.2) ties rest (0.2) and comes first, threats are 0. Its
            // first navigate action heads for a point up to 141 units away, over open ground.
            object navigate = null;
            for (int frame = 0; frame < 60 && navigate == null; frame++)
            {
                server.Frames(1);
                navigate = CurrentIntention(entity) is AIActionExploreGround explore ? Read(typeof(AIBaseAction), explore, "_childAction") : null;
            }
            var target = Assert.IsAssignableFrom<IIntentionNavigate>(navigate).Target;
            float before = Vector3.Distance(entity.Transform.position, target);
            server.Frames(20);

            // A unit or more closer, unless it started within the 2 units its move counts as arrived.
            Assert.True(Vector3.Distance(entity.Transform.position, target) < Mathf.Max(before - 1f, 2f));
            Assert.DoesNotContain(server.Log, line => line.Contains("Gave up on move action") || line.Contains("Exception"));

            // An explicit request 30 units behind it, on the ground, becomes the navigate action's target.
            var exploring = (AIActionExploreGround)CurrentIntention(entity);
            var requested = Vector3.Scale(entity.Transform.position + (entity.Transform.position - target).normalized * 30f, new Vector3(1, 0, 1));
            exploring.ExplicitExplore(requested + Vector3.up * 500f);
            Assert.Equal(requested, ((IIntentionNavigate)Read(typeof(AIBaseAction), exploring, "_childAction")).Target);
        }
    }

    [Fact]
    public void GroundCarnivoreSearchesForFoodWhenItsHighestPriorityIsNutrition()
    {
        using (var server = new HeadlessServer())
        {
            var entity = GroundCreature<AIActionMappingGroundAnimalCarnivore>(server);

            // Nutrition (1.0) outranks explore and rest (0.2) and threats (0).
            server.Frames(60);

            Assert.IsType<AIActionMaintainNutrition>(CurrentIntention(entity));
            // Each nutrition think creates the find-food action; with no food perceived it is impossible, and nutrition
            // hands it back to the pool in the same think.
            var pool = (System.Collections.IDictionary)Read(typeof(ClassInstancePool), ClassInstancePool.Instance, "_classPool");
            Assert.Contains((System.Collections.Generic.Queue<object>)pool[typeof(AIActionFindFood)], action => ((IAIIntention)action).GetStatus() == EAIActionStatus.Impossible);
            Assert.DoesNotContain(server.Log, line => line.Contains("Exception"));
        }
    }

    [Fact]
    public void RangedCreatureShotLeavesAtItsHorizontalSpeedAndComesDownOnTheAimPoint()
    {
        using (var server = new HeadlessServer())
        {
            var spitter = new GameObject("Spitter").AddComponent<RangedCreatureAttackBehavior>();
            spitter.TargetYOffset = 1f;
            var velocity = spitter.CalculateShotVelocity(Vector3.zero, new Vector3(12, 4, 0));

            // 12 units at 6 a second: after 2 s under gravity 25 it is at the aim point, 5 units up.
            Assert.Equal(6f, new Vector3(velocity.x, 0f, velocity.z).magnitude, 3);
            Assert.Equal(5f, velocity.y * 2f - 0.5f * 25f * 2f * 2f, 3);
        }
    }

    [Fact]
    public void CreatureRanksTwoPlayersSeenAtTheSameLongRangeAndItsHostilityTowardsThemFades()
    {
        using (var server = new HeadlessServer())
        {
            new GameObject("Tracker").AddComponent<EntityTracker>();
            server.Frames(1);
            var creature = new GameObject("Creature");
            creature.AddComponent<GenericRelationshipBuilder>();
            var perception = creature.AddComponent<AIPerception>();
            var players = new[] { new GameObject("PlayerServer"), new GameObject("PlayerServer") };
            players[0].transform.position = new Vector3(600f, 0f, 0f);
            players[1].transform.position = new Vector3(-600f, 0f, 0f);
            foreach (var player in players) player.AddComponent<MemoryObject>().ResetEntity();

            // First sight, then twice more, as each hit from them makes it perceive them.
            for (int i = 0; i < 3; i++) foreach (var player in players) perception.ForcePercieve(player);
            var nearest = System.Threading.Tasks.Task.Run(() => perception.GetNearestRelationships(ERelationshipTag.Enemy, float.MaxValue));

            Assert.True(nearest.Wait(5000));
            Assert.Equal(2, nearest.Result.Count);
            // The second sighting clamps their hostility to -100, the third takes a thousandth of it off.
            Assert.All(nearest.Result.Values, r => Assert.Equal(-99.9f, ((AIIRelationship)r).CurrentSentiment, 3));
        }
    }

    #endregion

    #region Spawning

    [Fact]
    public void AirDropSpawnsItsLandingObjectOnceThoughTheCrateTouchesDownAgain()
    {
        using (var world = new ItemWorld())
        {
            world.Host();
            var builder = WorldTests.RegisteredBuilder("Car", "Car");
            var config = WorldTests.NetworkPrefab<AirDropMachine>("Crate").GetComponent<NetworkInstantiateConfig>();
            config.GetComponent<AirDropMachine>().SpawnOnLanding = builder;
            NetworkObjectPool.Instance.InitializePools(true);
            var crate = HNetworkManager.Instance.NetInstantiate(config, new Vector3(0, 50, 0), Quaternion.identity).GetComponent<AirDropMachine>();

            // Lands, bounces and lands again.
            crate.OnCollisionEnter(new Collision());
            crate.OnCollisionEnter(new Collision());

            Assert.Single(Object.FindObjectsOfType<SpawnObject>());
        }
    }

    static ObjectPicker<SpawnObjectBuilder>.LevelObjectMapping<SpawnObjectBuilder> Mapping(int levelLimit, SpawnObjectBuilder value) =>
        new ObjectPicker<SpawnObjectBuilder>.LevelObjectMapping<SpawnObjectBuilder>
        {
            LevelLimit = levelLimit,
            ProbabilityPairs = { new ObjectPicker<SpawnObjectBuilder>.LevelObjectMapping<SpawnObjectBuilder>.ProbabilityPair { Value = value } }
        };

    [Fact]
    public void BuilderWhosePickerHasNoVariantForTheLevelSpawnsItsOwnPrefab()
    {
        using (var world = new ItemWorld())
        {
            world.Host();
            var builder = WorldTests.RegisteredBuilder("Boar", "Boar");
            // Up to level 10 the picker's slot is left empty: no variant, the builder's own prefab. From level 11 the elite one.
            var elite = ScriptableObject.CreateInstance<SpawnObjectBuilder>();
            elite.Prefab = WorldTests.NetworkPrefab<SpawnObject>("EliteBoar");
            builder.PrefabPicker.Mapping.Add(Mapping(10, null));
            builder.PrefabPicker.Mapping.Add(Mapping(100, elite));
            NetworkObjectPool.Instance.InitializePools(true);

            var spawned = builder.Spawn(Vector3.zero, Quaternion.identity, 5);

            Assert.Equal("Boar(Clone)", spawned.name);
            Assert.Equal(5, spawned.GetComponent<SpawnObject>().SpawnedLevel);
        }
    }

    [Fact]
    public void PaintedCellsThatPlayerActivityActivatesTakeTheDensityCoefficient()
    {
        using (var world = new Survival())
        {
            var config = new SpawnConfiguration { DensityCoefficient = 2.5f, CellSpawnRates = new CellSpawnRateMapping(), Deserialized = true };
            var director = Site.Inactive("Spawns", go => go.AddComponent<SpawnDirector>().Data = ScriptableObject.CreateInstance<SpawnDirectorData>()).GetComponent<SpawnDirector>();
            director.Data.Spawns.Add(config);
            int cell = director.PainterGridManager.GetCell(Survival.SpawnPoint);
            config.CellSpawnRates[cell] = 2;
            // As the level loads and hosts: the director registers with the activity grid and runs; the player heats the cells around it.
            director.OnAfterDeserialize();
            director.StartCoroutine(director.Processor());
            world.Join();
            world.Lobby.Server.Frames(10);

            Assert.Equal(5f, config.GetCell(cell, false).Density);
        }
    }

    #endregion
}
