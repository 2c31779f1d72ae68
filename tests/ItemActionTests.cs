/*
 * Tests item actions by placing items into a hosted storage, sending the server the RPC a client
 * sends, then checking storage contents and item components. Each theory row pairs an input with
 * its expected outcome: opening a loot case, paying amber to protect gear, and renaming an item
 * with a name token. Put and Pick keep the setup of slot contents and context-menu picks short.
 */
using System.Linq;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using uLink;
using UnityEngine;
using Xunit;

/// <summary>
/// Item actions: a client's context-menu pick arrives at GlobalItemManager.RPCItemContextMenu,
/// which runs the matching server-side entry of the item's components.
/// </summary>
public class ItemActionTests
{
    /// <summary>
    /// Creates an item of any generator with the given stack size and places it in the slot;
    /// ItemWorld.Stack does the same but only for rope.
    /// </summary>
    static ItemObject Put(Inventory storage, int slot, ItemGeneratorAsset gen, int size)
    {
        var item = GlobalItemManager.Instance.CreateItem(gen, size);
        storage.SetSlot(slot, item);
        return item;
    }

    /// <summary>
    /// Sent as if from the server player; the text is the context-menu entry key that the item's
    /// component answers to.
    /// </summary>
    static void Pick(ItemObject item, string text) =>
        Peer.Send(NetworkPlayer.server, GlobalItemManager.Instance, "RPCItemContextMenu", item.ItemId, text);

    [Theory]
    [InlineData(2, 1)]
    [InlineData(1, 0)]
    public void OpeningLootCaseFromContextMenuRollsLootIntoItsStorageAndUsesOneCase(int cases, int casesLeft)
    {
        using (var world = new ItemWorld())
        {
            new GameObject("Loot").AddComponent<LootCalculator>();
            var tree = ScriptableObject.CreateInstance<LootTree>();
            // One roll over a single child with probability 1 and a fixed 2..2 stack, so every
            // opening yields exactly 2 rope; starting with 2 cases leaves 1, starting with 1
            // leaves none.
            tree.Root = new LootTreeNodeRollGroup { RollCount = 1, Children = { new LootTreeNodeItemGenerator { LootResult = world.Rope, MinStack = 2, MaxStack = 2, SiblingProbability = 1f } } };
            var caseGen = CraftingTests.Gen("Case", 5, new ItemComponentLootCase { LootTree = tree });
            var storage = world.Storage(10);
            world.Host(storage);
            var item = Put(storage, 0, caseGen, cases);
            world.Server.Frames(1);

            Pick(item, "UI/Context/Open");

            Assert.Equal(2, storage.CountItem(world.Rope));
            Assert.Equal(casesLeft, storage.CountItem(caseGen));
        }
    }

    [Theory]
    [InlineData(3, 0, 3)]
    [InlineData(2, 2, 0)]
    public void ProtectFromContextMenuPaysAmberFromTheStorageOnlyWhenThereIsEnough(int amber, int amberLeft, int protectedFlag)
    {
        using (var world = new ItemWorld())
        {
            var amberGen = CraftingTests.Gen("Amber", 50);
            RuntimeAssetManager.Instance.RefList.AmberItem = amberGen;
            // A flat curve with value 3 between 0 and 10, so protection costs 3 amber whatever the
            // input: 3 amber pays and leaves 0, while 2 is not enough and both stay.
            GlobalItemManager.Instance.AmberProtectionCostCurve = AnimationCurve.Linear(0f, 3f, 10f, 3f);
            var gear = CraftingTests.Gen("Gear", 1, new ItemComponentAmberProtectionStorage());
            var storage = world.Storage(10);
            world.Host(storage);
            var item = Put(storage, 0, gear, 1);
            Put(storage, 1, amberGen, amber);

            Pick(item, "UI/Context/Protect");

            Assert.Equal(amberLeft, storage.CountItem(amberGen));
            // The flag holds 3 once protection was paid for and 0 when the payment failed.
            Assert.Equal(protectedFlag, item.GetComponent<ItemComponentAmberProtectionStorage>().IsProtected);
        }
    }

    [Theory]
    [InlineData("Old Faithful", "Old Faithful", 0)]
    [InlineData("abc", null, 1)]
    public void RenameRpcWritesTheNameOverrideAndUsesTheTokenOnlyForAValidName(string name, string stored, int tokensLeft)
    {
        using (var world = new ItemWorld())
        {
            new GameObject("Loot").AddComponent<LootCalculator>();
            var mutator = ScriptableObject.CreateInstance<ItemObjectMutatorStack>();
            mutator.Components.Add(new ItemMutatorAddNameOverrideComponent());
            var tokenGen = CraftingTests.Gen("Namer", 5, new ItemComponentNameApplier { NameComponentMutator = mutator });
            var storage = world.Storage(10);
            world.Host(storage);
            var target = world.Stack(storage, 0, 1);
            var token = Put(storage, 1, tokenGen, 1);
            world.Server.Frames(1);

            // The arguments are the target item, the token item and the name; "Old Faithful" is
            // stored as the name key and uses the token, while "abc" is refused, leaving no name
            // override and the token in storage.
            Peer.Send(NetworkPlayer.server, GlobalItemManager.Instance, "RPCNameItem", target.ItemId, token.ItemId, name);

            // The null-conditional lets the assertion pass when a refused rename adds no name
            // override component.
            Assert.Equal(stored, target.GetComponent<ItemComponentNameOverride>()?.NameKey);
            Assert.Equal(tokensLeft, storage.CountItem(tokenGen));
        }
    }
}
