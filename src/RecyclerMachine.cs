/*
 * Predicts and performs the breakdown of stored items into their recipe materials. Awake builds a
 * lookup from item generator to recipe, and every storage invalidation reruns
 * UpdateExpectedDisplay. That method fills ExpectedOutputs with recursively expanded material
 * counts scaled by Efficiency, and fills UnmodifiedItems with inputs that have no usable recipe. A
 * client requests a run through BeginCraftingClient. On the server, StartCraft recomputes both
 * collections, destroys every stored item not in UnmodifiedItems, and gives the expected outputs
 * back into the same storage. GetEffects tags items that would be broken down with an icon effect.
 */
using System.Collections.Generic;
using System.Linq;

using uLink;
using UnityEngine;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

#pragma warning disable CS0067

[UsedImplicitly]
public class RecyclerMachine : BaseMachine<RecyclerMachine>, IObjectComponentIconEffectProvider {
    public List<RecipeList> Recipes = new List<RecipeList>();

    public IconEffectBase AtomicItemIconEffect;

    public int SourceStartSlot;
    public int SourceEndSlot = 11;

    public float Efficiency = 0.6f;

    /// <summary>
    /// Filled only in Awake; UpdateExpectedDisplay, BreakdownItem and GetEffects read it to decide
    /// what gets broken down.
    /// </summary>
    private Dictionary<ItemGeneratorAsset, RecipeDefinition> _recipeLookup = new Dictionary<ItemGeneratorAsset, RecipeDefinition>();

    public readonly Dictionary<ItemGeneratorAsset, int> ExpectedOutputs = new Dictionary<ItemGeneratorAsset, int>();

    public readonly List<ItemObject> UnmodifiedItems = new List<ItemObject>();

    private List<ItemObject> _newOutputItems = new List<ItemObject>();

    public System.Action OnExpectedOutputInvalidate;

    protected override void Awake()
    {
        base.Awake();

        foreach (RecipeList recipeList in Recipes)
        {
            foreach (ICraftable craftable in recipeList.Craftables)
            {
                RecipeDefinition recipeDefinition = craftable as RecipeDefinition;
                ItemGeneratorAsset generatorAsset = craftable.GetGeneratorAsset();
                // Generators carrying ItemComponentHasDurability get no lookup entry, so such
                // items land in UnmodifiedItems and stay in storage.
                if (generatorAsset == null || generatorAsset.GetComponent<ItemComponentHasDurability>() != null)
                {
                    // Non durability items are converted in bulk
                    continue;
                }

                if(recipeDefinition == null)
                {
                    // A RecipeDefinitionGroup must be used if the first returned recipe is valid, try to get it
                    RecipeDefinitionGroup groupDefinition = craftable as RecipeDefinitionGroup;
                    // A group is accepted only when its first recipe exists, and the entry stored
                    // is the group's GetFirstDefinition.
                    if (groupDefinition == null || groupDefinition.Recipes.Count == 0 || groupDefinition.Recipes[0] == null )
                    {
                        continue;
                    }
                    _recipeLookup[generatorAsset] = groupDefinition.GetFirstDefinition();
                }
                else
                {
                    // A recipe without materials would break down into nothing, so it gets no
                    // entry.
                    if (recipeDefinition.Materials == null || recipeDefinition.Materials.Count == 0)
                    {
                        // you either should put things that can't be recycled here or are bad and the players should feel bad too
                        continue;
                    }
                    _recipeLookup[generatorAsset] = recipeDefinition;
                }
            }
        }
        // Subscribing here keeps ExpectedOutputs and UnmodifiedItems current whenever the storage
        // contents change.
        Storage.Invalidated += StorageOnInvalidated;
    }

    protected override float Think(float tickSize) {
        return 0;
    }

    private void StorageOnInvalidated(Inventory sender) {
        UpdateExpectedDisplay();
    }

    public bool BeginCraftingClient()
    {
        // Always reports true; the server alone decides whether the craft runs.
        RPC("RPCStartCraft", RPCMode.Server);
        return true;
    }

    [RPC]
    public void RPCStartCraft(NetworkMessageInfo info) {
        // Only the server performs the craft, and only for a sender with authority over the
        // machine.
        if (!Network.isServer) {
            return;
        }
        if (!HasAuthority(info.sender)) {
            return;
        }
        StartCraft();
    }

    public void StartCraft() {
        // Recomputing first makes the destruction pass and the outputs match the storage as it is
        // now.
        UpdateExpectedDisplay();
        // Sync stays suspended while items are removed and added, and resumes only after the last
        // output is given.
        Storage.SuspendSync();

        for (int i = 0; i < Storage.Capacity; i++) {
            ItemObject item = Storage.GetSlot(i);
            if (item == null) {
                continue;
            }

            if (UnmodifiedItems.Contains(item)) {
                // unmodified items are left in the storage unit
                continue;
            }

            Singleton<GlobalItemManager>.Instance.DestroyItem(item);
            InventoryUtilities.RemoveItem(Storage, item);
        }

        // The buffer is reused across crafts, so it is cleared to hold only this run's new items.
        _newOutputItems.Clear();

        foreach (KeyValuePair<ItemGeneratorAsset, int> output in ExpectedOutputs) {
            Singleton<GlobalItemManager>.Instance.CreateItemWithStackOverflow(output.Key, _newOutputItems, output.Value);
        }

        foreach (ItemObject item in _newOutputItems) {
            Storage.GiveItemServer(item);
        }

        Storage.ResumeSync();
    }

    private void UpdateExpectedDisplay() {
        ExpectedOutputs.Clear();
        UnmodifiedItems.Clear();

        for (int i = 0; i < Storage.Capacity; i++) {
            // Any slot whose offset is not Coord.Zero is skipped.
            if (Storage.GetSlotOffset(i) != Coord.Zero) {
                continue;
            }

            ItemObject input = Storage.GetSlot(i);
            if (input == null) {
                continue;
            }

            RecipeDefinition recipe = null;
            // Only recipes yielding exactly one item are broken down; inputs with no entry or a
            // multi-item recipe stay in storage untouched.
            if (!_recipeLookup.TryGetValue(input.Generator, out recipe) || recipe.StackSizeOutput != 1) {
                // Multiple results from input recipes, or an input with no recipe, will be recycled unmodified
                UnmodifiedItems.Add(input);
                continue;
            }

            // The whole stack is expanded at once; a stack of 4 whose recipe uses 3 wood adds 12
            // wood.
            BreakdownItem(input.Generator, input.StackSize);
        }

        // Enumerating a copy allows writing back into ExpectedOutputs, since changing a dictionary
        // during its own enumeration throws InvalidOperationException.
        List<KeyValuePair<ItemGeneratorAsset, int>> outputs = ExpectedOutputs.ToList();
        foreach (KeyValuePair<ItemGeneratorAsset, int> output in outputs) {
            // Counts are rounded down after scaling; with Efficiency 0.6, 12 wood becomes
            // floor(7.2) = 7.
            int efficiencyModifiedValue = Mathf.FloorToInt(output.Value * Efficiency);
            if (efficiencyModifiedValue <= 0) {
                continue;
            }

            ExpectedOutputs[output.Key] = efficiencyModifiedValue;
        }

        // Listeners are notified only after the server invalidation and after both collections are
        // final.
        InvalidateServer();

        if (OnExpectedOutputInvalidate != null)
        {
            OnExpectedOutputInvalidate();
        }
    }

    /// <summary>
    /// Recurses into materials that have their own recipe, with the material count for the whole
    /// stack.
    /// </summary>
    private void BreakdownItem(ItemGeneratorAsset item, int stackSize) {
        if (stackSize == 0) {
            return;
        }

        RecipeDefinition recipe = null;
        if (!_recipeLookup.TryGetValue(item, out recipe) || recipe.Materials == null) {
            return;
        }

        foreach (LootConfigSimple material in recipe.Materials) {
            if (_recipeLookup.ContainsKey(material.Item)) {
                // A material with its own recipe recurses with the full count; for 2 plates of 5
                // metal in a recipe that outputs 2, a stack of 4 adds 5 * 8 / 2 = 20 metal.
                // Integer division drops remainders.
                BreakdownItem(material.Item, material.Count * stackSize);
            } else if (ExpectedOutputs.ContainsKey(material.Item)) {
                ExpectedOutputs[material.Item] += (material.Count * stackSize) / recipe.StackSizeOutput;
            } else {
                ExpectedOutputs[material.Item] = (material.Count * stackSize) / recipe.StackSizeOutput;
            }
        }
    }

    public void GetEffects(IItemComponentObject itemComponentObject, List<IIconEffect> buffer) {
        if (AtomicItemIconEffect == null) {
            return;
        }

        ItemObject itemObject = itemComponentObject as ItemObject;
        if (itemObject == null) {
            return;
        }

        RecipeDefinition recipe;
        if (!_recipeLookup.TryGetValue(itemObject.Generator, out recipe)) {
            return;
        }

        // This matches the check in UpdateExpectedDisplay, so only single-output recipes get the
        // atomic icon.
        if (recipe.StackSizeOutput > 1) {
            return;
        }

        buffer.Add(AtomicItemIconEffect);
    }
}
