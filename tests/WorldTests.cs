/*
 * Each test builds its own objects inside a HeadlessServer and drives them with engine frames or
 * with console commands through server.Run, checking the lines those commands return. Tests that
 * need server-side behaviour set the shared uLink.Network.isServer flag themselves and clear it in
 * finally. The load balancer tests use TextAutoFit components as cheap slow updaters, whose width
 * records which frame last ticked them. NetworkPrefab is internal and is also used by the spawn
 * and weather tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;
using Xunit;

/// <summary>
/// World jobs whose core runs without a hosted level: the load balancer that ticks slow updaters,
/// day and night, loot rolls, town events and binary effects.
/// </summary>
public class WorldTests
{
    /// <summary>Engine frames with a little real time between them, as the balancer runs on the network clock.</summary>
    static void Frames(HeadlessServer server, int count)
    {
        // The 3 ms sleep lets the network clock move between frames.
        for (int i = 0; i < count; i++) { Thread.Sleep(3); server.Frames(1); }
    }

    /// <summary>Text fitters, slow updaters of the game's UI: a tick sets the width to the text's length times Bias and costs 20.</summary>
    static List<TextAutoFit> Fitters(int count, float thinksPerSecond)
    {
        var list = new List<TextAutoFit>();
        for (int i = 0; i < count; i++)
        {
            // The text of "x" has length 1, so a tick sets the width to exactly the Bias.
            var go = new GameObject("Fitter" + i, typeof(RectTransform), typeof(UnityEngine.UI.Text));
            go.GetComponent<UnityEngine.UI.Text>().text = "x";
            var fitter = go.AddComponent<TextAutoFit>();
            fitter.ThinksPerSecond = thinksPerSecond;
            list.Add(fitter);
        }
        return list;
    }

    static float Width(TextAutoFit fitter) => ((RectTransform)fitter.transform).sizeDelta.x;

    /// <summary>One frame with a new Bias: the fitters ticked in it are those whose width became that Bias.</summary>
    static int TickedInFrame(HeadlessServer server, List<TextAutoFit> fitters, float bias)
    {
        // Each frame gets a different Bias, so a width equal to it can only come from a tick in
        // this frame, not from an earlier one.
        fitters.ForEach(f => f.Bias = bias);
        Frames(server, 1);
        return fitters.Count(f => Width(f) == bias);
    }

    #region Load balancer

    [Fact]
    public void LoadBalancerTicksDueSlowUpdatersWithinTheFrameBudget()
    {
        using (var server = new HeadlessServer())
        {
            // Each tick costs 21 with its visit, so after two ticks 42 of the 50 are spent, which
            // is still under budget. A third tick may start and bring the total to 63, and none
            // starts after that.
            server.Run("loadbalancerframebudget 50");
            var due = Fitters(15, 1000f);
            // The idle fitter's Bias is never set, and its width of 100 shows that it was ticked
            // at least once even at 0.001 thinks per second. The due fitters' Bias runs from 1 to
            // 30, so none of them can show 100.
            var idle = Fitters(1, 0.001f)[0];
            var perFrame = new List<int>();
            for (int frame = 1; frame <= 30; frame++) perFrame.Add(TickedInFrame(server, due, frame));
            // Every visited item costs one unit of the budget of 50, on top of what its tick reports.
            Assert.All(perFrame, n => Assert.InRange(n, 0, 3));
            // At least one frame must reach the third tick, or the budget would be cutting off
            // sooner than the costs allow.
            Assert.Contains(3, perFrame);
            Assert.All(due, f => Assert.NotEqual(100f, Width(f)));
            Assert.Equal(100f, Width(idle));

            // A disabled updater leaves the balancer; enabled again it is ticked again.
            var one = due[0];
            one.gameObject.SetActive(false);
            // The width from this fitter's last tick; a tick in frames 31 to 45 would change it to
            // that frame's number.
            float width = Width(one);
            for (int frame = 31; frame <= 45; frame++) TickedInFrame(server, due, frame);
            Assert.Equal(width, Width(one));
            one.gameObject.SetActive(true);
            for (int frame = 46; frame <= 60; frame++) TickedInFrame(server, due, frame);
            // Once re-enabled, a tick in frames 46 to 60 sets the width to a new frame number.
            Assert.NotEqual(width, Width(one));
        }
    }

    [Fact]
    public void DumpLoadBalancerNeedsMonitoringThenListsCostPerUpdater()
    {
        using (var server = new HeadlessServer())
        {
            // At 1000 thinks per second the single fitter is due on every frame.
            Fitters(1, 1000f);
            Assert.Contains("You need to enable Monitoring Performance", server.Run("dumploadbalancer"));
            server.Run("monitorloadbalancer 1");
            // Monitoring needs frames to run before the dump has figures to show.
            Frames(server, 12);
            string dump = string.Join("\n", server.Run("dumploadbalancer"));
            Assert.Contains("Cycle rate: ", dump);
            // The entry is named by type and object name and shows the tick's cost of 20.
            Assert.Matches(@"TextAutoFit-Fitter0, Cost: 20\s+Calls: 1\]", dump);
        }
    }

    #endregion

    #region Day and night

    static TimeManager HostTime(float startTime = 0f)
    {
        // The flag is set directly, and every test that calls this helper clears it in finally.
        uLink.Network.isServer = true;
        var level = new GameObject("Level").AddComponent<LevelRootRegister>();
        // The level's start time as a fraction of the day.
        level.SkyboxParameters.StartTime = startTime;
        return TimeManager.Instance;
    }

    [Fact]
    public void HostingStartsTheClockAtTheLevelsStartTimeAndSetTimeLandsFromThere()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                // As GameManager.Host: the clock counts from now, then the level hosts.
                HostTime(0.25f).SeedTime(uLink.NetworkTime.serverTime);
                server.Game.GameState = EGameState.Hosting;
                // The hour of 0.25 is 6; the minute may read 0 or 1 because the clock keeps
                // running after seeding. The fields have no zero padding.
                Assert.Matches(@"^6:[01]:\d+ on day 0$", server.Run("time").Single());
                Assert.Contains(server.Run("settime 0.5"), l => Regex.IsMatch(l, @"^Set time to 12:0:\d+ on day \d+$"));
                // settime also writes the level's start time, so the new time survives a fresh
                // seeding.
                Assert.Equal(0.5f, LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters.StartTime, 2);
            }
            finally { uLink.Network.isServer = false; }
        }
    }

    [Fact]
    public void SetTimeMovesTheClockAndFreezeTimeHoldsIt()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                var time = HostTime();
                server.Frames(1);
                Assert.Contains(server.Run("settime 0.25"), l => Regex.IsMatch(l, @"^Set time to 6:0:\d+ on day \d+$"));
                Assert.Contains(server.Run("settime 0.75"), l => Regex.IsMatch(l, @"^Set time to 18:0:\d+ on day \d+$"));
                // A little slack above 0.75 allows for the clock running between the command and
                // the read.
                Assert.InRange(time.GetCurrentGameTime().DayPercentage, 0.749f, 0.752f);

                server.Run("freezetime");
                server.Frames(1);
                string frozen = server.Run("time").Single();
                Assert.StartsWith("18:0:", frozen);
                // The snapshot is taken after freezetime has been applied for a frame.
                double offset = time.GetCurrentGameTime().offset;
                // Over 1.1 real seconds a running clock would move about 71.5 game seconds.
                Thread.Sleep(1100);
                server.Frames(1);
                // A running clock moves 65 game seconds per real second at the default lengths.
                Assert.InRange(time.GetCurrentGameTime().offset - offset, 0, 0.1);
            }
            finally { uLink.Network.isServer = false; }
        }
    }

    [Fact]
    public void TimeCommandsNeedTheServer()
    {
        using (var server = new HeadlessServer())
        {
            // Without HostTime, isServer is still false here.
            Assert.Contains("SetTime must be executed on the server!", server.Run("settime 0.5"));
            // daylength is refused with the same SetTime message.
            Assert.Contains("SetTime must be executed on the server!", server.Run("daylength 20"));
        }
    }

    [Fact]
    public void DayAndNightLengthsSetTheLevelAndReshapeTheDisplayedHour()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                var time = HostTime();
                server.Run("daylength 20");
                server.Run("nightlength 10");
                var sky = LevelSingleton<LevelRootRegister>.LevelInstance.SkyboxParameters;
                Assert.Equal(20f, sky.DayLength);
                Assert.Equal(10f, sky.NightLength);
                // The scale is 86400 game seconds over the 30 s cycle: 86400 / (20 + 10) = 2880.
                // The defaults of 900 and 420 give 86400 / 1320, about 65.45, which matches the 65
                // per second noted below.
                Assert.Equal(2880f, time.TimeScale);
                // Two thirds of the cycle is day: real 4:00 to 20:00 shows as 6:00 to 18:00.
                Assert.Equal(6f, time.ApplyTimeBias(4f / 24f), 3);
                Assert.Equal(18f, time.ApplyTimeBias(20f / 24f), 3);
            }
            finally { uLink.Network.isServer = false; }
        }
    }

    [Theory]
    [InlineData(900f, 420f)]
    public void BiasCurveMapsDawnAndDuskToSixAndEighteen(float day, float night)
    {
        // The curve starts as the identity from 0 to 24 hours, so any change comes from
        // UpdateBiasCurve.
        var curve = AnimationCurve.Linear(0f, 0f, 24f, 24f);
        TimeManager.UpdateBiasCurve(ref curve, day, night);
        // For 900 and 420, halfDay is 900 / 1320 × 12 ≈ 8.18 h, so real 3.82 must show as 6 and
        // real 20.18 as 18.
        float halfDay = day / (day + night) * 12f;
        Assert.Equal(0f, curve.Evaluate(0f), 3);
        Assert.Equal(6f, curve.Evaluate(12f - halfDay), 3);
        Assert.Equal(18f, curve.Evaluate(12f + halfDay), 3);
        Assert.Equal(24f, curve.Evaluate(24f), 3);
        // Every half hour is checked, so the displayed hour never stalls or runs backwards.
        for (float hour = 0.5f; hour < 24f; hour += 0.5f)
            Assert.True(curve.Evaluate(hour) > curve.Evaluate(hour - 0.5f), "displayed hour must rise at " + hour);
    }

    #endregion

    #region Loot

    static ItemGeneratorStaticAsset Item(string name, ushort maxStack)
    {
        var asset = ScriptableObject.CreateInstance<ItemGeneratorStaticAsset>();
        asset.name = name;
        // The maximum stack size decides how merged drops are split.
        asset.DataProvider.MaxStackSize = maxStack;
        return asset;
    }

    internal static LootTreeNodeItemGenerator Drop(ItemGeneratorAsset item, int min, int max, float weight = 1f, float failsPerSuccess = 0f)
    {
        // SiblingProbability is the child's weight among its siblings; a weight of 0 means the
        // child is never drawn.
        return new LootTreeNodeItemGenerator { LootResult = item, MinStack = min, MaxStack = max, SiblingProbability = weight, FailsPerSuccess = failsPerSuccess };
    }

    internal static LootTree Tree(int rollCount, bool withoutReplacement, params LootTreeNodeBase[] children)
    {
        var tree = ScriptableObject.CreateInstance<LootTree>();
        tree.Root = new LootTreeNodeRollGroup { RollCount = rollCount, RollWithoutReplacement = withoutReplacement, Children = children.ToList() };
        // As after loading the asset: caches the sibling weights.
        tree.Root.Validate();
        return tree;
    }

    internal static LootCalculator Calculator(HeadlessServer server)
    {
        new GameObject("Loot").AddComponent<LootCalculator>();
        // One frame passes before LootCalculator.Instance is read.
        server.Frames(1);
        return LootCalculator.Instance;
    }

    [Fact]
    public void RollConfigMergesStackableDropsAndSplitsThemIntoFullStacks()
    {
        using (var server = new HeadlessServer())
        {
            var wood = Item("Wood", 10);
            var axe = Item("Axe", 1);
            // Three rolls without replacement over three children draw each child once. Wood gives
            // 12 + 13 = 25, which at a maximum of 10 splits into 10, 10 and 5.
            var loot = Calculator(server).RollConfig(Tree(3, true, Drop(wood, 12, 12), Drop(axe, 1, 1), Drop(wood, 13, 13)));
            Assert.Equal(new[] { 10, 10, 5 }, loot.Where(i => i.Generator == wood).Select(i => i.StackSize));
            Assert.Single(loot, i => i.Generator == axe && i.StackSize == 1);
        }
    }

    [Fact]
    public void RollGroupSkipsAnEmptyChildSlotWhenRollingEveryChild()
    {
        using (var server = new HeadlessServer())
        {
            var wood = Item("Wood", 10);
            // As many rolls as children, without replacement: every child is rolled in turn.
            var loot = Calculator(server).RollConfig(Tree(2, true, Drop(wood, 4, 4), null));
            Assert.Equal(4, Assert.Single(loot, i => i.Generator == wood).StackSize);
        }
    }

    [Theory]
    [InlineData(true, 1f, 1, 1)]   // without replacement the two weighted children come once each
    [InlineData(false, 0f, 2, 0)]  // with replacement the same child can come twice
    public void RollGroupDrawsChildrenByWeight(bool withoutReplacement, float weightB, int expectA, int expectB)
    {
        using (var server = new HeadlessServer())
        {
            var a = Item("A", 1);
            var b = Item("B", 1);
            var never = Item("Never", 1);
            // The middle child has weight 0. With replacement and weightB 0, only A can be drawn,
            // so both draws are A. Without replacement, A and B come once each.
            var tree = Tree(2, withoutReplacement, Drop(a, 1, 1), Drop(never, 1, 1, 0f), Drop(b, 1, 1, weightB));
            var calculator = Calculator(server);
            // The draws are random, so 200 rounds give a wrong draw many chances to show.
            for (int roll = 0; roll < 200; roll++)
            {
                var loot = calculator.RollConfig(tree);
                Assert.Equal(expectA, loot.Count(i => i.Generator == a));
                Assert.Equal(expectB, loot.Count(i => i.Generator == b));
                Assert.DoesNotContain(loot, i => i.Generator == never);
            }
        }
    }

    [Theory]
    [InlineData(0f, 1f)]
    [InlineData(4f, 0.25f)]
    public void FailsPerSuccessSetsTheDropChance(float failsPerSuccess, float chance)
    {
        using (var server = new HeadlessServer())
        {
            var gem = Item("Gem", 1);
            var tree = Tree(1, true, Drop(gem, 1, 1, 1f, failsPerSuccess));
            var calculator = Calculator(server);
            // 4000 rolls keep the sampled rate well inside the ±0.04 band for these chances.
            int drops = Enumerable.Range(0, 4000).Count(_ => calculator.RollConfig(tree).Count == 1);
            Assert.InRange(drops / 4000f, chance - 0.04f, chance + 0.04f);
        }
    }

    [Fact]
    public void ColourByLevelSpreadsTheSpawnLevelsOfARolledItemOverItsGradient()
    {
        using (var server = new HeadlessServer())
        {
            // A mutator stack as its asset loads it: the first custom colour from a black to white gradient by level.
            var stack = ScriptableObject.CreateInstance<ItemObjectMutatorStack>();
            stack.ComponentsJson.Add(new DerivedComponentJsonDataRow
            {
                AssemblyQualifiedName = typeof(ItemMutatorSetCustomColors).AssemblyQualifiedName,
                JsonText = "{\"Color1Generator\":{\"$type\":\"MutatorGeneratorColorByLevel\",\"LevelGradient\":{\"m_ColorKeys\":["
                    + "{\"color\":{\"r\":0,\"g\":0,\"b\":0,\"a\":1},\"time\":0},{\"color\":{\"r\":1,\"g\":1,\"b\":1,\"a\":1},\"time\":1}]}}}",
            });
            // Builds the mutator components from the JSON rows, as happens after the asset loads.
            stack.OnAfterDeserialize();
            var dye = ScriptableObject.CreateInstance<ItemGeneratorDynamicAsset>();
            dye.DataProvider.MaxStackSize = 1;
            dye.MutatorStack.Add(stack);

            // A spawn level of 500 must land halfway along the black-to-white gradient, so the red
            // channel reads 0.5.
            var loot = Calculator(server).RollConfig(Tree(1, true, Drop(dye, 1, 1)), new SpawnEventSourceData(500, ERarity.Common, Vector3.zero));
            Assert.Equal(0.5f, Assert.Single(loot).GetComponent<ItemComponentCustomColors>().Color1.r, 3);
        }
    }

    #endregion
    #region Town events

    internal static GameObject NetworkPrefab<T>(string name) where T : Component
    {
        var prefab = new GameObject(name);
        // The prefab stays inactive, so components added to it do not run Awake until a copy is
        // activated.
        prefab.SetActive(false);
        prefab.AddComponent<HNetworkView>();
        // The config is registered with the pool before the component T is added; pools are built
        // later by InitializePools.
        NetworkObjectPool.Instance.NetworkPrefabObjects.Add(prefab.AddComponent<NetworkInstantiateConfig>());
        prefab.AddComponent<T>();
        return prefab;
    }

    /// <summary>A spawn builder for a server-pooled prefab, registered in the asset database as "name-builder".</summary>
    internal static SpawnObjectBuilder RegisteredBuilder(string name, string prefabName)
    {
        var builder = ScriptableObject.CreateInstance<SpawnObjectBuilder>();
        builder.Prefab = NetworkPrefab<SpawnObject>(prefabName);
        builder.Prefab.GetComponent<NetworkInstantiateConfig>().PoolServer = true;
        // The GUID is the lowercased name plus "-builder", so "Wood" becomes "wood-builder".
        RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = name.ToLowerInvariant() + "-builder", Name = name, Object = builder, Type = builder.GetType() });
        return builder;
    }

    [Fact]
    public void TownEventDirectorStartsTheFirstEventAfterFourIntervalsAndCyclesOnCommand()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                // Sets isServer, which the director's server-side work needs; it is cleared in
                // finally.
                HostTime();
                // The network prefabs the asset database would hold: the event and the map marker it shows.
                var prefab = NetworkPrefab<BaseTownEvent>("TestEvent");
                var refs = ScriptableObject.CreateInstance<HackyScriptReferencesList>();
                refs.NetworkedMapMarker = NetworkPrefab<NetworkedMapMarkerServer>("Marker");
                RuntimeAssetManager.Instance.RefListProxy = refs;
                RuntimeAssetManager.Instance.ResolveProxies();
                // Pools are built only after the event and marker prefabs are registered.
                NetworkObjectPool.Instance.InitializePools(true);
                // The town's container points at the event prefab that the director spawns.
                new GameObject("Town").AddComponent<BaseTownEventDataContainer>().NetworkObjectPrefab = prefab;
                server.Game.GameState = EGameState.Hosting;

                var go = new GameObject("Director");
                go.SetActive(false);
                // The director is set up while its object is inactive, so its interval and rate
                // are in place before it is enabled and joins the load balancer.
                var director = go.AddComponent<TownEventDirector>();
                director.TimeBetweenEvents = 0.5f;
                director.ThinksPerSecond = 1000f;
                go.SetActive(true);

                // Ticked by the load balancer, but quiet for 4 x 0.5 s of game time.
                Frames(server, 36);
                Assert.Null(director.CurrentEvent);
                Frames(server, 10);
                var first = director.CurrentEvent;
                Assert.NotNull(first);
                // The event's map marker keeps its state buffered for players who join later.
                var marker = first.DataContainer.MapMarker.NetworkObject;
                // The marker's InitialData call is kept in the buffered RPCs, so it is sent again
                // to later joiners.
                Assert.Contains(marker.networkView.BufferedRPCs, rpc => rpc.RPCName == "InitialData");

                // Completion frees the director; the next event waits one interval.
                first.ForceShutdown();
                Assert.Null(director.CurrentEvent);
                Frames(server, 6);
                Assert.Null(director.CurrentEvent);
                Frames(server, 10);
                Assert.NotNull(director.CurrentEvent);

                // The command reports "Cycled" and leaves an event running.
                Assert.Contains("Cycled", server.Run("cycletownevent"));
                Assert.NotNull(director.CurrentEvent);

                // Disabled and enabled again, the director keeps the one event the town holds.
                go.SetActive(false);
                go.SetActive(true);
                server.Run("cycletownevent");
                // Pooled copies of the prefab have no container; the town's one event is the only one that does.
                Assert.Single(Object.FindObjectsOfType<BaseTownEvent>(true), e => e.DataContainer != null);
            }
            finally { uLink.Network.isServer = false; }
        }
    }

    #endregion
    #region Stats and effects

    [Fact]
    public void BinaryEffectsRunOutOnServerTicksUnlessPermanent()
    {
        using (var server = new HeadlessServer())
        {
            try
            {
                // Binary effects count down only on the server, so the flag is set here.
                uLink.Network.isServer = true;
                var entity = new GameObject("Entity");
                entity.AddComponent<HNetworkView>();
                var stats = entity.AddComponent<EntityStats>();
                var cold = ScriptableObject.CreateInstance<AppliedEntityBinaryEffect>();
                var marker = ScriptableObject.CreateInstance<AppliedEntityBinaryEffect>();
                stats.AddBinaryEffect(cold, 2f);
                // A lifetime of 0 marks the effect as permanent.
                stats.AddBinaryEffect(marker, 0f);
                // After 1.5 of its 2 seconds, the cold effect is still present.
                stats.SlowUpdate(1.5f);
                Assert.True(stats.HasBinaryEffect(cold));
                // Adding it again refreshes the lifetime.
                stats.AddBinaryEffect(cold, 2f);
                // After the refresh, 1.5 s of the new 2 s have passed.
                stats.SlowUpdate(1.5f);
                Assert.True(stats.HasBinaryEffect(cold));
                // 2.5 s since the refresh, past its 2 s, so the effect has run out.
                stats.SlowUpdate(1f);
                Assert.False(stats.HasBinaryEffect(cold));
                // Even after 100 s the permanent marker stays.
                stats.SlowUpdate(100f);
                Assert.True(stats.HasBinaryEffect(marker));
            }
            finally { uLink.Network.isServer = false; }
        }
    }

    #endregion
}
