/*
 * Each test builds a BiomeManager on a new object, gives its BiomeManagerData a base biome, adds
 * grid mappings for the cell under a test position, and then checks what the manager or a consumer
 * of it computes. The first two tests call EngineLoop.Reset before and after, inside try/finally.
 * The raycast and weather tests run inside a HeadlessServer instead. The weather test also starts
 * a uLink server and drives a pooled WeatherSystem through its timing RPC, sent by the Sync
 * helper.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Weather and biomes: the biome grid weights the game blends for each cell.
/// </summary>
public class WeatherTests
{
    /// <summary>
    /// Makes a named HurtBiome asset; the name is only a label for the test.
    /// </summary>
    static HurtBiome Biome(string name)
    {
        var biome = ScriptableObject.CreateInstance<HurtBiome>();
        biome.name = name;
        return biome;
    }

    /// <summary>
    /// Makes a mapping that sets one cell's weight as a byte, read out of 255, so 102 is 0.4 and 51
    /// is 0.2.
    /// </summary>
    static HurtBiomeGridMapping Mapping(HurtBiomeGridMapping.EBiomeBlendMode mode, int cell, byte weight)
    {
        var mapping = new HurtBiomeGridMapping { BlendMode = mode };
        mapping[cell] = weight;
        return mapping;
    }

    /// <summary>A biome manager on a grid of 10, with a base biome and no painted biomes yet.</summary>
    static BiomeManager Manager()
    {
        // Initialize is called last, once Data, the grid size and the base biome are set.
        var manager = new GameObject("Biomes").AddComponent<BiomeManager>();
        manager.Data = ScriptableObject.CreateInstance<BiomeManagerData>();
        manager.Data.GridSize = 10;
        manager.Data.BaseHurtBiome = Biome("Base");
        manager.Initialize();
        return manager;
    }

    [Fact]
    public void NormalizeBiomeSharesOnlyWhatTheGreedyBiomeLeavesInACell()
    {
        // Reset runs before the test and again in finally, so objects created here do not carry
        // into other tests.
        EngineLoop.Reset();
        try
        {
            var manager = Manager();
            var data = manager.Data;

            var position = new Vector2(25f, -35f);
            // The cell comes from the same position that FillGenerateBiomeData is given, so both
            // mappings land in the cell that the fill reads.
            int cell = manager.GridManager.GetCell(position.x0z());
            var greedy = Biome("Greedy");
            var normal = Biome("Normal");
            data.BiomeGridDictionary.Add(greedy, Mapping(HurtBiomeGridMapping.EBiomeBlendMode.Greedy, cell, 102));
            // The normalize biome's own weight of 51 (0.2) is not what it receives: as the only
            // normalize biome it is scaled to fill everything the greedy biome leaves.
            data.BiomeGridDictionary.Add(normal, Mapping(HurtBiomeGridMapping.EBiomeBlendMode.Normalize, cell, 51));

            var result = new BiomeCellData();
            manager.FillGenerateBiomeData(position, result);

            // Greedy claims 102/255 = 0.4 first; the lone normalize biome gets the remaining 0.6.
            Assert.Equal(0.6f, result.Result[normal].Value, 3);
        }
        finally
        {
            EngineLoop.Reset();
        }
    }

    [Fact]
    public void PrebuildMaterialSwapTakesTheHighestBiomeOnceThePaintedBiomesCoverMostOfTheCell()
    {
        EngineLoop.Reset();
        try
        {
            var manager = Manager();
            var data = manager.Data;

            var rock = new GameObject("Rock").AddComponent<MeshRenderer>();
            rock.transform.position = new Vector3(25f, 0f, -35f);
            // The mappings are keyed by the rock's own cell, so the swap reads the weights set
            // below.
            int cell = manager.GridManager.GetCell(rock.transform.position);
            // 100 + 60 of 255: the painted biomes cover most of the cell, the forest the most of them.
            var forest = Biome("Forest");
            data.BiomeGridDictionary.Add(forest, Mapping(HurtBiomeGridMapping.EBiomeBlendMode.Normalize, cell, 100));
            data.BiomeGridDictionary.Add(Biome("Desert"), Mapping(HurtBiomeGridMapping.EBiomeBlendMode.Normalize, cell, 60));
            var swap = new GameObject("Swap").AddComponent<PrebuildMaterialSwap>();
            // The materials have no shader; the test only compares them by reference.
            swap.Original = new Material((Shader)null);
            var forestRock = new Material((Shader)null);
            swap.Replacements = new System.Collections.Generic.List<PrebuildMaterialSwap.MaterialBiomePair>
            {
                new PrebuildMaterialSwap.MaterialBiomePair { Biome = forest, Material = forestRock },
                new PrebuildMaterialSwap.MaterialBiomePair { Biome = data.BaseHurtBiome, Material = new Material((Shader)null) },
            };
            // The rock starts with the Original material, which is the slot the swap looks to
            // replace.
            rock.sharedMaterials = new[] { swap.Original };

            // Called directly, as the level build step would call it.
            swap.OnLevelPreBuildStep();
            Assert.Same(forestRock, rock.sharedMaterials[0]);
        }
        finally
        {
            EngineLoop.Reset();
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void InvertedCastBiomeEffectIsNotAppliedWhileTheCastIsClear(bool towardSun)
    {
        using (var server = new HeadlessServer())
        {
            var key = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            // The effect's range reaches both signs, so the velocity check below is not held at
            // zero by a bound.
            var warmth = new StandardEntityFluidEffect(0f, 0f) { MinValue = -100f, MaxValue = 100f, EffectKey = key };
            var stats = CombatTests.Entity(warmth);
            var entity = stats.gameObject;

            // Shelter warms only under cover: inverted, it holds while the cast is blocked. Nothing blocks it here.
            var effect = new EntityEffectFluid(key, EEntityEffectFluidModifierType.Continuous, 2f);
            // Both kinds of cast are inverted, one straight up and one toward the sun.
            BiomeEntityEffect shelter = towardSun
                ? (BiomeEntityEffect)new SunRaycastBiomeEntityEffect { InvertCast = true, Effect = effect }
                : new RaycastBiomeEntityEffect { InvertCast = true, Direction = Vector3.up, Effect = effect };
            var manager = new GameObject("Biomes").AddComponent<BiomeManager>();
            manager.Data = ScriptableObject.CreateInstance<BiomeManagerData>();
            manager.Data.BaseHurtBiome = Biome("Base");
            manager.Data.BaseHurtBiome.Components.Add(shelter);
            manager.Initialize();

            // NetworkStart lets the biome object pick up the base biome's components; with a clear
            // cast and the inversion, the continuous rate of 2 must not reach the warmth velocity.
            entity.AddComponent<BiomeObject>().NetworkStart();
            Assert.Equal(0f, warmth.GetVelocity());
        }
    }

    /// <summary>
    /// The creation time is the server time set back by age, and 300 is the rolled duration in
    /// seconds.
    /// </summary>
    static void Sync(WeatherSystem system, float age) =>
        Peer.Send(uLink.NetworkPlayer.server, system, "RPCSyncProxy", (float)uLink.NetworkTime.serverTime - age, 300f);

    [Fact]
    public void WeatherSystemLastsItsWarningPlusItsRolledDurationAndFadesBeforeItEnds()
    {
        using (var server = new HeadlessServer())
        {
            server.Frames(1);
            // The server is started for the network instantiation below and is disconnected in
            // finally whatever the outcome.
            uLink.Network.InitializeServer(10, 12871);
            try
            {
                var manager = new GameObject("Biomes").AddComponent<BiomeManager>();
                manager.Data = ScriptableObject.CreateInstance<BiomeManagerData>();
                manager.Data.BaseHurtBiome = ScriptableObject.CreateInstance<HurtBiome>();
                manager.Initialize();
                var prefab = WorldTests.NetworkPrefab<WeatherSystem>("Storm");
                prefab.GetComponent<WeatherSystem>().Biome = ScriptableObject.CreateInstance<HurtBiome>();
                var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
                refs.NetworkedMapMarker = WorldTests.NetworkPrefab<NetworkedMapMarkerServer>("Marker");
                RuntimeAssetManager.Instance.RefListProxy = refs;
                RuntimeAssetManager.Instance.ResolveProxies();
                var config = prefab.GetComponent<NetworkInstantiateConfig>();
                config.PoolServer = true;
                config.InitialPoolServer = 1;
                // Pools are built only after every prefab, including the storm and the marker, is
                // registered.
                NetworkObjectPool.Instance.InitializePools(true);
                var system = HNetworkManager.Instance.NetInstantiate(config, Vector3.zero, Quaternion.identity).GetComponent<WeatherSystem>();
                server.Frames(2);
                // The timing RPC: created 120 s warning + 270 s ago, rolled for a 300 s event; ends past 420 s.
                Sync(system, 390f);
                // At 390 s of the 420 s total, 30 s remain, so the strength is part way through
                // its fade.
                Assert.InRange(system.CurrentStrength, 0.01f, 0.99f);
                server.Frames(2);
                Assert.True(system.gameObject.activeSelf);
                // At 430 s, 10 s past the end, the system is expected to deactivate within the
                // next frames.
                Sync(system, 430f);
                server.Frames(2);
                Assert.False(system.gameObject.activeSelf);
            }
            finally { uLink.Network.Disconnect(); }
        }
    }
}
