/*
 * Tests crafting machines on the headless server: the player crafter, a drill, a fabricator, a
 * recycler and a cash teller. Gen registers an item generator and reinitialises the global item
 * manager so the item can be created. Machine puts a machine on a storage object and runs the
 * caller's setup. It then hosts the storage, hands it to a player with an inactive body, and
 * delivers OnNetInstantiate as a spawn would. Each request is sent through Peer.Send as the sender
 * that Machine returns. Frames lets real time pass so time-driven machines make progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>
/// Crafting and machines on the server: each machine sits on a storage object owned by a
/// living player, and the player's requests arrive at the machine's RPC entry.
/// </summary>
public class CraftingTests
{
    /// <summary>
    /// Each call registers the generator in RuntimeHurtDB under a guid built from its name, then
    /// reinitialises GlobalItemManager so the new generator is known.
    /// </summary>
    internal static ItemGeneratorStaticAsset Gen(string name, int maxStack, params ItemComponentBase[] components)
    {
        var gen = ScriptableObject.CreateInstance<ItemGeneratorStaticAsset>();
        gen.name = name;
        gen.DataProvider.NameKey = "Items/" + name;
        // The stack size is cast to ushort, so values above 65535 would wrap.
        gen.DataProvider.MaxStackSize = (ushort)maxStack;
        gen.Components.AddRange(components);
        RuntimeHurtDB.Instance.RegisterAsset(new HurtAssetDatabaseRecord { Guid = "0f2e-" + name, Name = name, Object = gen, Type = gen.GetType() });
        GlobalItemManager.Instance.Initialize();
        return gen;
    }

    /// <summary>
    /// A recipe making one output from count units of a single material.
    /// </summary>
    static RecipeDefinition Recipe(ItemGeneratorAsset output, ItemGeneratorAsset material, int count) =>
        new RecipeDefinition { Generator = output, Materials = { new LootConfigSimple { Item = material, Count = count } } };

    static RecipeList List(params ICraftable[] recipes)
    {
        var list = ScriptableObject.CreateInstance<RecipeList>();
        list.Craftables.AddRange(recipes);
        return list;
    }

    /// <summary>The machine on a hosted storage, owned by a living player, started as a network spawn starts it.</summary>
    static T Machine<T>(ItemWorld world, Action<T> setup, out NetworkMessageInfo sender, Inventory pocket = null) where T : Component
    {
        var storage = world.Storage(20);
        storage.DefaultCapacity = 10;
        storage.gameObject.AddComponent<GenericDeviceUsableInterfaceServer>();
        // The interface component is added before the machine, and setup runs before hosting and
        // OnNetInstantiate, so the machine's settings are in place when it starts.
        var machine = storage.gameObject.AddComponent<T>();
        setup?.Invoke(machine);
        world.Host(pocket == null ? new[] { storage } : new[] { storage, pocket });
        // A joined player (with a session) where the machine pays into a pocket; otherwise a bare peer.
        var player = pocket == null ? new NetworkPlayer(7) : world.Server.Connect();
        var entity = new GameObject("Player");
        // The body is inactive before PlayerStatManager is added, so that component's Awake does
        // not run.
        entity.SetActive(false);
        entity.AddComponent<PlayerStatManager>();
        player.localData = entity;
        storage.networkView.Owner = player;
        // DontRequireReceiver calls OnNetInstantiate on each component of the storage object that
        // defines it, as a network spawn would, without failing if none does.
        storage.gameObject.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        sender = new NetworkMessageInfo(player);
        return machine;
    }

    static void SetPowered<T>(BaseMachine<T> machine, bool powered, NetworkMessageInfo sender) where T : SlowUpdaterRefTracked<T> =>
        Peer.Send(sender.sender, machine, "SetPoweredServer", powered);

    static void Frames(ItemWorld world, int count)
    {
        // Sleeping 3 ms before each frame lets wall-clock time pass between frames, so machines
        // that track elapsed time see progress.
        for (int i = 0; i < count; i++) { Thread.Sleep(3); world.Server.Frames(1); }
    }

    /// <summary>
    /// Each plank costs 3 rope out of 7. A count of 2 uses 6 and leaves 1. A count of 3 needs 9, so
    /// nothing is made and all 7 rope remain.
    /// </summary>
    [Theory]
    [InlineData(2, 2, 1)]
    [InlineData(3, 0, 7)]
    public void CraftRequestMakesTheWholeCountFromMaterialsOrNothing(int count, int planks, int ropeLeft)
    {
        using (var world = new ItemWorld())
        {
            var plank = Gen("Plank", 20);
            var crafter = Machine<PlayerCrafter>(world, c => c.RecipeLists = new[] { List(Recipe(plank, world.Rope, 3)) }, out var sender);
            world.Stack(crafter.Storage, 0, 7);

            Peer.Send(sender.sender, crafter, "RPCBeginCraftingServer", (byte)0, 0, count);

            Assert.Equal(planks, crafter.Storage.CountItem(plank));
            Assert.Equal(ropeLeft, crafter.Storage.CountItem(world.Rope));
        }
    }

    [Fact]
    public void PoweredDrillBurnsFuelRollsLootIntoItsStorageAndStopsWhenDry()
    {
        using (var world = new ItemWorld())
        {
            // A burn speed of 2 with a two-item fuel stack gives the drill only a short powered
            // run.
            var fuel = Gen("Fuel", 50, new ItemComponentFuel { BurnSpeed = 2f });
            var ore = Gen("Ore", 50);
            var tree = ScriptableObject.CreateInstance<LootTree>();
            // Every roll yields exactly one ore.
            tree.Root = new LootTreeNodeRollGroup { RollCount = 1, Children = { new LootTreeNodeItemGenerator { LootResult = ore, MinStack = 1, MaxStack = 1, SiblingProbability = 1f } } };
            new GameObject("Loot").AddComponent<LootCalculator>();
            // A tiny spawn time and a high think rate let a few frames cover many drill cycles.
            var drill = Machine<DrillMachine>(world, d => { d.LootConfig = tree; d.SpawnTime = 0.01f; d.ThinksPerSecond = 1000f; }, out var sender);
            drill.Storage.SetSlot(0, GlobalItemManager.Instance.CreateItem(fuel, 2));

            SetPowered(drill, true, sender);
            Assert.True(drill.Powered);
            Frames(world, 3);
            // After three frames one of the two fuel items has been burned.
            Assert.Equal(1, drill.Storage.GetSlot(0).StackSize);
            Frames(world, 25);
            Assert.Null(drill.Storage.GetSlot(0));
            // With its fuel gone the drill switches itself off, having produced at least one ore.
            Assert.False(drill.Powered);
            Assert.True(drill.Storage.CountItem(ore) > 0);

            // Without fuel the drill refuses to start.
            SetPowered(drill, true, sender);
            Assert.False(drill.Powered);
        }
    }

    [Fact]
    public void FabricatorCraftsACopyOfTheBlueprintsItemWhoseSeedDataIsItsOwn()
    {
        using (var world = new ItemWorld())
        {
            // A craft-time curve that is zero everywhere makes the craft finish at the first
            // think.
            var fabricator = Machine<FabricatorMachine>(world, f => { f.Settings.CraftTime = AnimationCurve.Linear(0f, 0f, 1f, 0f); f.ThinksPerSecond = 1000f; }, out var sender);
            var blueprint = GlobalItemManager.Instance.CreateItem(Gen("Print", 1, new ItemComponentBlueprintStorage(), new ItemComponentHasStorage()));
            var nested = GlobalItemManager.Instance.CreateItem(world.Rope);
            nested.GetOrAddUniqueComponent<ItemComponentBlackboardSeedData>().SetOrAdd("Ammo", 5);
            // The blueprint's stored item has its own seed data ("Ammo" = 5).
            blueprint.GetComponent<ItemComponentItemStorage>().NestedItems[0] = nested;
            fabricator.Storage.SetSlot(0, blueprint);

            Peer.Send(sender.sender, fabricator, "BeginCraftingServer");
            Frames(world, 10);
            var copy = fabricator.Storage.GetSlot(1);
            Assert.NotSame(nested, copy);
            // Changing the copy's seed data leaves the original at 5, so the copy's seed data is
            // separate from the blueprint item's.
            copy.GetComponent<ItemComponentBlackboardSeedData>().SetOrAdd("Ammo", 0);

            Assert.Equal(5, nested.GetComponent<ItemComponentBlackboardSeedData>().BlackboardSeedValues[0].Value);
        }
    }

    /// <summary>
    /// One plank yields 1 rope, though its recipe takes 3. Five boxes, made from planks, yield 18
    /// rope and leave no planks or boxes, so breakdown continues through planks to rope.
    /// </summary>
    [Theory]
    [InlineData(1, 0, 1)]
    [InlineData(0, 5, 18)]
    public void RecyclerBreaksStoredItemsDownToTheirMaterialsScaledByEfficiency(int planks, int boxes, int rope)
    {
        using (var world = new ItemWorld())
        {
            var plank = Gen("Plank", 20);
            var box = Gen("Box", 20);
            var recipes = List(Recipe(plank, world.Rope, 3), Recipe(box, plank, 2));
            var recycler = Machine<RecyclerMachine>(world, r => r.Recipes.Add(recipes), out var sender);
            if (planks > 0) recycler.Storage.SetSlot(0, GlobalItemManager.Instance.CreateItem(plank, planks));
            if (boxes > 0) recycler.Storage.SetSlot(1, GlobalItemManager.Instance.CreateItem(box, boxes));

            Peer.Send(sender.sender, recycler, "RPCStartCraft");

            Assert.Equal(0, recycler.Storage.CountItem(plank) + recycler.Storage.CountItem(box));
            Assert.Equal(rope, recycler.Storage.CountItem(world.Rope));
        }
    }

    [Fact]
    public void TellerPaysOutTheCashStatInNotesAndTakesNotesBackIntoIt()
    {
        using (var world = new ItemWorld())
        {
            var twenty = Gen("Twenty", 10, new ItemComponentCashItem { Value = 20 });
            var one = Gen("One", 50, new ItemComponentCashItem { Value = 1 });
            var key = ScriptableObject.CreateInstance<EntityFluidEffectKey>();
            var pocket = world.Storage(21);
            // Passing the pocket makes Machine join a real player, whose session can carry the
            // body set below.
            var atm = Machine<AutomaticTellerMachine>(world, a => { a.CashKey = key; a.CashItems = new List<ItemGeneratorAsset> { twenty, one }; }, out var sender, pocket);
            var cash = new StandardEntityFluidEffect { EffectKey = key, MaxValue = 1000f, Value = 100f };
            var body = new GameObject("Body");
            body.SetActive(false);
            var entity = body.AddComponent<EntityReferenceCache>();
            entity.Stats = body.AddComponent<EntityStats>();
            entity.Stats.AddFluidEffect(cash);
            entity.Storage = pocket;
            // The session's world entity supplies the cash stat and the pocket the notes go into.
            GameManager.Instance.GetSession(sender.sender).WorldPlayerEntity = entity;

            Peer.Send(sender.sender, atm, "WithdrawServer", 47);
            Assert.Equal(53f, cash.Value);
            // The 47 paid out comes as two twenties and seven ones, 40 + 7, with the larger note
            // used first.
            Assert.Equal(2, pocket.CountItem(twenty));
            Assert.Equal(7, pocket.CountItem(one));

            Peer.Send(sender.sender, atm, "WithdrawServer", 60);
            // A withdrawal of 60 exceeds the remaining 53, so nothing changes.
            Assert.Equal(53f, cash.Value);

            var notes = Enumerable.Range(0, pocket.Capacity).Select(pocket.GetSlot).First(i => i != null && i.Generator == twenty);
            Peer.Send(sender.sender, atm, "DepositServer", notes.ItemId, -1, -1);
            // Depositing the stack of two twenties adds 40 (53 to 93) and removes the notes from
            // the pocket.
            Assert.Equal(93f, cash.Value);
            Assert.Equal(0, pocket.CountItem(twenty));
        }
    }
}
