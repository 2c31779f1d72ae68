/*
 * Builds a flat list of craftable recipes from the assigned recipe lists, tracks the client's
 * selected recipe, craft count and sub-recipe index, and crafts on the server against the
 * machine's Storage. On the client, BeginCraftingClient checks materials locally and sends the
 * selection index, sub-index and count to the server by RPC. The server checks the sender's
 * authority, then CraftServer checks materials again and creates the items one at a time.
 * ChangeRecipeLists swaps the lists at runtime and sends their database indices as a buffered RPC,
 * so clients rebuild CraftableItems in the same order. Crafts are identified by their position in
 * CraftableItems, so server and clients must resolve the same recipe lists.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

public partial class Crafter : BaseMachine<Crafter>
{
    /// <summary>
    /// Handler typed to receive the list of missing materials when a craft fails.
    /// </summary>
    public Crafter.CraftFailedEvent OnCraftFailed;

    public RecipeList[] RecipeLists;

    /// <summary>
    /// Flattened craftables from the non-null lists, in list order and then entry order. The
    /// indices into this list are what client and server exchange, so both ends must build it the
    /// same way.
    /// </summary>
    protected List<ICraftable> CraftableItems = new List<ICraftable>();

    /// <summary>
    /// Number of items to craft per request; SetCraftCount keeps it at 1 or more.
    /// </summary>
    private int _craftCount = 1;

    /// <summary>
    /// Index into CraftableItems. GetCurrentSelectedRecipe treats an out-of-range value as no
    /// selection.
    /// </summary>
    private int _currentlySelected;

    /// <summary>
    /// Chooses which alternative recipe of a RecipeDefinitionGroup is used; it is sent with the
    /// craft request.
    /// </summary>
    private int _recipeSubIndex;

    [NonSerialized]
    public uLink.NetworkPlayer NetworkPlayer;

    private static List<LootConfigSimple> _missingItemsBuffer = new List<LootConfigSimple>();

    public Crafter()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        // Null lists and null entries are skipped. A craftable without a generator asset is logged
        // and dropped, so every craftable that is added has a generator.
        for (int i = 0; i < this.RecipeLists.Length; i++)
        {
            if (!(this.RecipeLists[i] == null))
            {
                for (int j = 0; j < this.RecipeLists[i].Craftables.Count; j++)
                {
                    if (this.RecipeLists[i].Craftables[j] != null)
                    {
                        ICraftable item = this.RecipeLists[i].Craftables[j];
                        ItemGeneratorAsset generatorAsset = item.GetGeneratorAsset();
                        if (!(generatorAsset == null))
                        {
                            this.CraftableItems.Add(item);
                        }
                        else
                        {
                            Debug.LogError(string.Format("Missing generator on {0}[{1}]", this.RecipeLists[i].name, j));
                        }
                    }
                }
            }
        }
        // Resends state after the list is built; PlayerCrafter's override sends it to the owner.
        this.InvalidateServer();
    }

    public void ChangeRecipeLists(RecipeList[] lists)
    {
        this.RecipeLists = lists;
        BitStreamPooled bufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetBufferedRPCLease(76873);
        // The payload is a UInt16 count followed by one UInt16 database index per list, which is
        // the format RPCChangeRecipeList reads back.
        bufferedRPCLease.Stream.WriteUInt16((ushort)lists.Length);
        RecipeList[] recipeListArray = lists;
        for (int i = 0; i < recipeListArray.Length; i++)
        {
            bufferedRPCLease.Stream.WriteUInt16(Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceIndex<RecipeList>(recipeListArray[i]));
        }
        // OthersBuffered means clients that join later also receive the change. The local instance
        // rebuilds directly below.
        this.RPCS("RPCChangeRecipeList", uLink.RPCMode.OthersBuffered, true, bufferedRPCLease, null);
        this.ReinitializeRecipeLists();
    }

    [RPC]
    public void RPCChangeRecipeList(uLink.BitStream stream)
    {
        // The server already applied the lists in ChangeRecipeLists, so only clients rebuild here.
        if (uLink.Network.isServer)
        {
            return;
        }
        ushort count = stream.ReadUInt16();
        this.RecipeLists = new RecipeList[count];
        for (int i = 0; i < count; i++)
        {
            // Each index is resolved back to its RecipeList asset through RuntimeHurtDB, so both
            // ends need the same database contents.
            this.RecipeLists[i] = Singleton<RuntimeHurtDB>.Instance.GetTypeInstanceFromIndex<RecipeList>(stream.ReadUInt16());
        }
        this.ReinitializeRecipeLists();
    }

    /// <summary>
    /// Uses the same filtering as Awake but clears CraftableItems first, so old recipes do not
    /// remain. The selection index is not reset here.
    /// </summary>
    private void ReinitializeRecipeLists()
    {
        this.CraftableItems.Clear();
        for (int i = 0; i < this.RecipeLists.Length; i++)
        {
            if (!(this.RecipeLists[i] == null))
            {
                for (int j = 0; j < this.RecipeLists[i].Craftables.Count; j++)
                {
                    if (this.RecipeLists[i].Craftables[j] != null)
                    {
                        ICraftable item = this.RecipeLists[i].Craftables[j];
                        ItemGeneratorAsset generatorAsset = item.GetGeneratorAsset();
                        if (!(generatorAsset == null))
                        {
                            this.CraftableItems.Add(item);
                        }
                        else
                        {
                            Debug.LogError(string.Format("Missing generator on {0}[{1}]", this.RecipeLists[i].name, j));
                        }
                    }
                }
            }
        }
        this.InvalidateServer();
    }

    public ICraftable GetCurrentSelectedRecipe()
    {
        // Example: with 3 craftables, indices 0 to 2 return a recipe, while 3 or -1 return null.
        if (this._currentlySelected < 0 || this._currentlySelected > this.CraftableItems.Count - 1)
        {
            return null;
        }
        return this.CraftableItems[this._currentlySelected];
    }

    public void SetCraftCount(int count)
    {
        // Zero or negative input becomes 1; the upper bound is int.MaxValue.
        count = Mathf.Clamp(count, 1, int.MaxValue);
        this._craftCount = count;
    }

    public int GetCurrentCraftCount()
    {
        return this._craftCount;
    }

    public void SetCurrentSelectedRecipe(ICraftable recipe)
    {
        int index = this.CraftableItems.IndexOf(recipe);
        int previous = this._currentlySelected;
        if (index != -1)
        {
            this._currentlySelected = index;
            // Count and sub-index reset only when the selection moves to a different recipe;
            // selecting the same recipe again keeps them. A recipe not in the list leaves the
            // selection unchanged.
            if (index != previous)
            {
                this.SetCraftCount(1);
                this.SetRecipeSubIndex(0);
            }
        }
    }

    public void SetRecipeSubIndex(int subIndex)
    {
        // Negative values become 0. The upper bound is left to RecipeDefinitionGroup.CurrentIndex,
        // which clamps the value when it is set.
        if (subIndex < 0)
        {
            subIndex = 0;
        }
        this._recipeSubIndex = subIndex;
    }

    /// <summary>
    /// Returns 0 and does no work per tick; crafting here completes as soon as it is requested.
    /// </summary>
    protected override float Think(float tickSize)
    {
        return 0f;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller that changes it changes the crafter's
    /// recipes.
    /// </summary>
    public List<ICraftable> GetRecipeDefinitions()
    {
        return this.CraftableItems;
    }

    private void CraftServer(int craftIndex, int count, int recipeSubIndex)
    {
        // The index comes from the client, so out-of-range values are dropped here.
        if (craftIndex < 0 || craftIndex > this.CraftableItems.Count - 1)
        {
            return;
        }
        ICraftable item = this.CraftableItems[craftIndex];
        RecipeDefinitionGroup companion = item as RecipeDefinitionGroup;
        // For a group, the sub-index selects which alternative's materials and stack size apply.
        // It is set before CanCraftItem so that the check uses that alternative.
        if (companion != null)
        {
            companion.CurrentIndex = recipeSubIndex;
        }
        // The whole count is checked up front. Example: a material needed 2 per item with count 3
        // requires 6 in storage; if storage is short, nothing is crafted.
        if (!this.CanCraftItem(item, count))
        {
            return;
        }
        // Each pass consumes one set of materials and gives one output.
        for (int i = 0; i < count; i++)
        {
            this.CreateAndGiveItem(item);
        }
        this.InvalidateServer();
    }

    /// <summary>
    /// True when the storage holds every crafting material count times over, and the upgrade
    /// source when the recipe has one.
    /// </summary>
    public bool CanCraftItem(ICraftable recipe, int count)
    {
        ItemGeneratorDynamicAsset upgradeSource = recipe.GetUpgradeSource();
        if (upgradeSource != null && !this.Storage.HasItem(upgradeSource, count))
        {
            return false;
        }
        List<LootConfigSimple> craftingMaterials = recipe.GetCraftingMaterials();
        for (int i = 0; i < craftingMaterials.Count; i++)
        {
            // Example: a recipe needing 4 of a material with count 5 asks HasItem for 20.
            if (!this.Storage.HasItem(craftingMaterials[i].Item, craftingMaterials[i].Count * count))
            {
                return false;
            }
        }
        return true;
    }

    private void CreateAndGiveItem(ICraftable recipe)
    {
        // The output is generated first. For upgrade recipes, state is then copied from the source
        // item; after that the materials are consumed and the item is handed over.
        ItemObject itemObject = recipe.GenerateItem();
        ItemGeneratorDynamicAsset upgradeSource = recipe.GetUpgradeSource();
        ItemObjectMutatorStack postUpgradeMutator = recipe.GetPostUpgradeMutator();
        if (upgradeSource != null)
        {
            ItemObject slot = null;
            int slotIndex = 0;
            // A linear scan picks the first slot whose item has the upgrade source's generator.
            while (slotIndex < this.Storage.Capacity)
            {
                ItemObject item = this.Storage.GetSlot(slotIndex);
                if (item == null || !(item.Generator == upgradeSource))
                {
                    slotIndex++;
                }
                else
                {
                    slot = item;
                    break;
                }
            }
            if (slot == null)
            {
                Debug.LogError("Couldn't find upgrade item, this shouldn't ever happen as CanCraftItem() returned true");
                return;
            }
            // Replays the source item's mutator history onto the new item in order, so its
            // generated modifiers carry over.
            List<KeyValuePair<ItemObjectMutatorStack, ItemGeneratorConfigurationBlock>> modifierStack = slot.GenerationHistory.ModifierStack;
            if (modifierStack != null)
            {
                for (int i = 0; i < modifierStack.Count; i++)
                {
                    itemObject.AddMutator(modifierStack[i].Key, modifierStack[i].Value);
                }
            }
            if (postUpgradeMutator != null)
            {
                // The post-upgrade mutator is applied after the copied history, with a fresh seed.
                ItemGeneratorConfigurationBlockSpawnSource itemGeneratorConfigurationBlock = new ItemGeneratorConfigurationBlockSpawnSource();
                itemGeneratorConfigurationBlock.Seed = LootCalculator.Instance.GenerateItemSeed();
                itemGeneratorConfigurationBlock.SourceData = SpawnEventSourceData.Default;
                itemObject.AddMutator(postUpgradeMutator, itemGeneratorConfigurationBlock);
            }
            // The name override key is copied only when both items have the component.
            ItemComponentNameOverride sourceNameOverride = slot.GetComponent<ItemComponentNameOverride>(false);
            if (sourceNameOverride != null)
            {
                ItemComponentNameOverride itemComponentNameOverride = itemObject.GetComponent<ItemComponentNameOverride>(false);
                if (itemComponentNameOverride != null)
                {
                    itemComponentNameOverride.NameKey = sourceNameOverride.NameKey;
                }
            }
            ItemComponentAmberProtectionStorage itemComponentAmberProtectionStorage = slot.GetComponent<ItemComponentAmberProtectionStorage>(false);
            // Protection carries over as the value 1 when the source's IsProtected is above 0.
            if (itemComponentAmberProtectionStorage != null && itemComponentAmberProtectionStorage.IsProtected > 0)
            {
                ItemComponentAmberProtectionStorage craftedAmberProtection = itemObject.GetComponent<ItemComponentAmberProtectionStorage>(false);
                if (craftedAmberProtection != null)
                {
                    craftedAmberProtection.IsProtected = 1;
                }
            }
        }
        List<LootConfigSimple> craftingMaterials = recipe.GetCraftingMaterials();
        for (int j = 0; j < craftingMaterials.Count; j++)
        {
            // Consumes the materials for one item; CraftServer calls this once per crafted item.
            InventoryUtilities.ConsumeItem(this.Storage, craftingMaterials[j].Item, craftingMaterials[j].Count);
        }
        // If storage cannot take the item, it is spawned in the world instead.
        if (!this.Storage.GiveItemServer(itemObject, 0, int.MaxValue, false, false))
        {
            GlobalItemManager.SpawnWorldItem(itemObject, this.Storage);
        }
    }

    public bool BeginCraftingClient(ICraftable recipe)
    {
        // This is a local pre-check against the client's view of storage; the server checks again
        // in CraftServer.
        if (!this.CanCraftItem(recipe, this._craftCount))
        {
            return false;
        }
        // The recipe is sent as a byte index into CraftableItems, so it depends on both ends
        // having the same list order.
        byte recipeIndex = (byte)this.CraftableItems.IndexOf(recipe);
        this.RPC("RPCBeginCraftingServer", uLink.RPCMode.Server, new object[] { recipeIndex, this._recipeSubIndex, this._craftCount });
        // Raises Invalidated so listeners refresh after the request is sent.
        if (this.Invalidated != null)
        {
            this.Invalidated();
        }
        return true;
    }

    [uLink.RPC]
    public void RPCBeginCraftingServer(byte index, int recipeSubIndex, int craftCount, uLink.NetworkMessageInfo info)
    {
        // Requests from senders without authority over this machine are ignored.
        if (!this.HasAuthority(info.sender))
        {
            return;
        }
        // Notifies the ICanCraftInitialize hook with this crafter and the sender before the craft
        // runs.
        Oxide.Core.Interface.CallHook("ICanCraftInitialize", this, info.sender);
        this.CraftServer(index, craftCount, recipeSubIndex);
    }

    /// <summary>
    /// Signature for OnCraftFailed handlers, which receive the missing materials.
    /// </summary>
    public delegate void CraftFailedEvent(List<LootConfigSimple> missingMats);
}
