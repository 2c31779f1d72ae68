/*
 * A fabricator that clones the item stored in a blueprint and repairs matching items. Slot 0 holds
 * the blueprint, slot 1 receives output, and slot 18 holds an item to repair. The server handles
 * craft requests this way: RPCStartCraft consumes ingredients, StartCraft stamps the start and
 * completion times, and CraftCoroutine places the clone after CraftTime. InvalidateServer sends
 * the remaining time to clients, and RPCSync rebuilds the local timing so GetProgress can draw a
 * bar. CanRepair and GetRepairText run the same ordered checks, one returning a bool and the other
 * a reason, and both share the repair math used in RPCStartRepair.
 */
using System.Collections;

using uLink;
using UnityEngine;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

#pragma warning disable CS0067

[UsedImplicitly]
public class ResearchFabricatorMachine : BaseMachine<ResearchFabricatorMachine> {
    /// <summary>
    /// A repair of 100% wears the blueprint a quarter as much as one craft does, which passes 1 to
    /// TriggerWear.
    /// </summary>
    private const float REPAIR_TO_CRAFT_COST_RATIO = 0.25f;
    private const int REPAIR_SLOT = 18;
    private const int BLUEPRINT_SLOT = 0;

    public float CraftTime = 20f;

    /// <summary>
    /// Holds -1 while idle; a positive value means a craft is in progress or predicted on this
    /// machine.
    /// </summary>
    public float CraftStartTime;

    public float CraftCompletionTime;

    protected override void Awake()
    {
        base.Awake();

        Storage.Invalidated += Storage_Invalidated;
    }

    protected override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        CraftStartTime = -1f;
        CraftCompletionTime = -1f;
    }

    private void Storage_Invalidated(Inventory sender) {
        if (!Network.isServer) {
            return;
        }
        //Destroy the machine once the blueprint is worn out and the output slot is empty
        ItemObject blueprintSlot = Storage.GetSlot(BLUEPRINT_SLOT);
        // The machine is destroyed only once the output slot is empty, so a finished item is never
        // lost with it.
        if (blueprintSlot != null && Storage.GetSlot(1) == null) {
            ItemComponentDurabilityStorage durabilityStorage = blueprintSlot.GetComponent<ItemComponentDurabilityStorage>();
            if (durabilityStorage != null && durabilityStorage.DurabilityValue <= 0) {
                // Contents are dropped before NetDestroy, so the stored items outlive the machine.
                Storage.DropAll();
                Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            }
        }
    }

    protected override float Think(float tickSize) {
        return 1;
    }

    public float GetProgress() {
        // Idle machines report zero; otherwise InverseLerp clamps the result to 0–1 across the
        // craft window.
        if (CraftStartTime <= 0f) {
            return 0f;
        }
        return Mathf.InverseLerp(CraftStartTime, CraftCompletionTime, Time.time);
    }

    public bool BeginCraftingClient() {
        // The request is always sent, and the local check only decides whether to start predicted
        // progress.
        RPC("RPCStartCraft", RPCMode.Server);

        // ask again on the client because we can't be sure of the result until completion
        if (!CanResearch()) {
            return false;
        }

        CraftStartTime = Time.time;
        // The local completion sits 0.1 seconds past the server's; RPCSync later replaces it with
        // the server's value.
        CraftCompletionTime = CraftStartTime + CraftTime + 0.1f;
        return true;
    }

    public bool BeginRepairClient() {
        if (!CanRepair()) {
            // The refusal is shown locally, and no request is sent.
            Singleton<AlertManager>.Instance.GenericTextClient("Cannot repair");
            return false;
        }

        RPC("RPCStartRepair", RPCMode.Server);
        return true;
    }

    [RPC]
    public void RPCStartCraft(NetworkMessageInfo info) {
        if (!HasAuthority(info.sender)) {
            return;
        }

        if (!CanResearch()) {
            return;
        }

        ItemObject blueprint = Storage.GetSlot(BLUEPRINT_SLOT);
        ItemComponentBlueprintStorage blueprintStorage = blueprint.GetComponent<ItemComponentBlueprintStorage>();
        // Each ingredient's GeneratorId indexes the global generator table, and that many items
        // are consumed from this storage.
        foreach (BlueprintIngredient ingredient in blueprintStorage.CraftCost) {
            ItemGeneratorAsset generatorAsset = Singleton<GlobalItemManager>.Instance.GetGenerators()[ingredient.GeneratorId];
            InventoryUtilities.ConsumeItem(Storage, generatorAsset, ingredient.StackSize);
        }

        StartCraft();
    }

    [RPC]
    public void RPCStartRepair(NetworkMessageInfo info) {
        if (!HasAuthority(info.sender)) {
            return;
        }

        if (!CanRepair()) {
            return;
        }

        ItemObject blueprint = Storage.GetSlot(BLUEPRINT_SLOT);
        ItemComponentDurabilityStorage blueprintDurabilityStorage = blueprint.GetComponent<ItemComponentDurabilityStorage>();
        //Apply durability damage
        ItemObject targetItem = Storage.GetSlot(REPAIR_SLOT);
        ItemComponentDurabilityStorage targetDurabilityStorage = targetItem.GetComponent<ItemComponentDurabilityStorage>();
        // Worked example: DurabilityLossSpeed 20 gives a wear per use of 5, so a blueprint at 3
        // durability can cover at most 3/5 = 60% of a repair.
        float blueprintWearPerUse = blueprintDurabilityStorage.DurabilityLossSpeed * REPAIR_TO_CRAFT_COST_RATIO;

        float maxBlueprintRepairPercentage = Mathf.Min(blueprintDurabilityStorage.DurabilityValue / blueprintWearPerUse, 1f);
        // An item at 75% is missing 25%; the repair amount is the smaller of this and the
        // blueprint's limit, so 25% here.
        float missingTargetDurabilityPercentage = Mathf.Clamp01(1f - targetDurabilityStorage.GetPercentage());

        float intendedRepairPercentage = missingTargetDurabilityPercentage > maxBlueprintRepairPercentage ? maxBlueprintRepairPercentage : missingTargetDurabilityPercentage;
        // With 25%, TriggerWear receives 0.25 * 0.25 = 0.0625 and the item gains 0.25 *
        // DurabilityMax, which is 50 points when the maximum is 200.
        blueprintDurabilityStorage.TriggerWear(blueprint, REPAIR_TO_CRAFT_COST_RATIO * intendedRepairPercentage);
        targetDurabilityStorage.Repair(targetItem, intendedRepairPercentage * targetDurabilityStorage.DurabilityMax);
    }

    public void StartCraft() {
        CraftStartTime = Time.time;
        CraftCompletionTime = CraftStartTime + CraftTime;
        InvalidateServer();
        // The coroutine is what finishes the craft; setting the times alone produces no item.
        StartCoroutine(CraftCoroutine());
    }

    
    public IEnumerator CraftCoroutine()
	{
        yield return new WaitForSeconds(CraftTime);

        // The blueprint is fetched again after the wait, since the storage may have changed during
        // it.
        ItemObject blueprint = Storage.GetSlot(BLUEPRINT_SLOT);
        if(blueprint == null)
        {
            Debug.LogError("Fabricator missing blueprint");
            yield break;
        }
            
        ItemComponentItemStorage nestedStorage = blueprint.GetComponent<ItemComponentItemStorage>();
        if (nestedStorage == null || nestedStorage.NestedItems[0] == null)
        {
            Debug.LogError("Empty or non blueprint in fabricator slot 0 " + blueprint.GetNameKey());
            yield break;
        }

        ItemComponentDurabilityStorage durability = blueprint.GetComponent<ItemComponentDurabilityStorage>();
        if (durability != null)
        {
            // One full use of wear is applied per completed craft.
            durability.TriggerWear(blueprint, 1);
        }


        ItemObject newItem = Singleton<GlobalItemManager>.Instance.CloneItem(nestedStorage.NestedItems[0]);
		// The clone goes into slot 1, the slot that CanResearch requires to be empty.
		Storage.SetSlot(1, newItem);

        CraftCompletionTime = -1f;
        CraftStartTime = -1f;
        InvalidateServer();
    }         
            

	protected override void InvalidateServer()
	{
        float currentTime = Time.time;

        // The previous buffered sync is removed first, so a late joiner receives only the latest
        // remaining time.
        RemoveRPCsByName("RPCSync");
        if (CraftStartTime > 0f)
        {
            // A relative delta is sent because each machine's Time.time differs. AllBuffered also
            // delivers it to players who join later.
            RPC("RPCSync", RPCMode.AllBuffered, CraftCompletionTime - currentTime);
        } else
        {
            // The stop is not buffered, so a late joiner sees the idle state only through the
            // cleared RPCSync buffer.
            RPC("RPCStop", RPCMode.Others);
        }
	}

    [RPC]
    public void RPCSync(float completionTimeDelta, NetworkMessageInfo info) {
        if (Network.isServer) {
            return;
        }

        float currentTime = Time.time;
        float originalCurrentTime = currentTime;

        // The completion time is rebuilt on this client's own clock from the server's remaining
        // seconds.
        float newCompletionTime = completionTimeDelta + currentTime;
        
        if (CraftStartTime > 0f)
        {
            float progressRatio = Mathf.InverseLerp(CraftStartTime, CraftCompletionTime, Time.time);
            float completionTimeDifference = newCompletionTime - originalCurrentTime;
            // The start time is solved so that progress keeps its current ratio. For start 10, end
            // 30 and now 20, the ratio is 0.5; a delta of 12 gives end 32 and start 32 - 12 / 0.5
            // = 8, so the bar stays at 50%.
            CraftStartTime = newCompletionTime - (completionTimeDifference / (1.0f - progressRatio ));
        } else
        {
            // With no local timing, progress counts from when this message arrived.
            CraftStartTime = originalCurrentTime;
        }

        CraftCompletionTime = newCompletionTime;
        // Receiving a sync marks the machine as running, which switches its powered components on.
        SetComponentsPowered(true);
    }
	
    [RPC]
    public void RPCStop(NetworkMessageInfo info) {
        if (Network.isServer) {
            return;
        }

        SetComponentsPowered(false);
        CraftStartTime = -1f;
        CraftCompletionTime = -1f;
    }

    public bool CanResearch() {
        // A positive completion time means a craft is already running or predicted.
        if (CraftCompletionTime > 0f) {
            return false;
        }

        if (Storage.GetSlot(1) != null) {
            return false;
        }

        ItemObject blueprint = Storage.GetSlot(BLUEPRINT_SLOT);
        if (blueprint == null) {
            return false;
        }
        ItemComponentBlueprintStorage blueprintStorage = blueprint.GetComponent<ItemComponentBlueprintStorage>();
        if (blueprintStorage == null) {
            return false;
        }
        ItemComponentDurabilityStorage blueprintDurabilityStorage = blueprint.GetComponent<ItemComponentDurabilityStorage>();
        // The blueprint must hold at least one DurabilityLossSpeed of durability to be used for a
        // craft.
        if (blueprintDurabilityStorage == null || blueprintDurabilityStorage.DurabilityValue < blueprintDurabilityStorage.DurabilityLossSpeed) {
            return false;
        }

        foreach (BlueprintIngredient ingredient in blueprintStorage.CraftCost) {
            ItemGeneratorAsset generatorAsset = Singleton<GlobalItemManager>.Instance.GetGenerators()[ingredient.GeneratorId];
            // Every ingredient must be present in the required amount before anything is consumed.
            if (!(Storage.HasItem(generatorAsset, (int)ingredient.StackSize))) {
                return false;
            }
        }

        return true;
    }

    public bool CanRepair() {
        if(CraftCompletionTime > 0f)
        {
            return false;
        }

        ItemObject blueprint = Storage.GetSlot(BLUEPRINT_SLOT);
        if(blueprint == null)
        {
            return false;
        }

        ItemComponentItemStorage nestedStorage = blueprint.GetComponent<ItemComponentItemStorage>();
        if (nestedStorage == null || nestedStorage.NestedItems[0] == null)
        {
            return false;
        }


        ItemObject targetItem = nestedStorage.NestedItems[0];
        ItemObject repairItem = Storage.GetSlot(REPAIR_SLOT);
        if(repairItem == null)
        {
            return false;
        }

        // The item in the repair slot must come from the same generator as the blueprint's stored
        // item.
        if(repairItem.Generator != targetItem.Generator)
        {
            return false;
        }

        ItemGeneratorConfigurationBlock targetBlock = targetItem.HasGenerationHistory()
            ? targetItem.GenerationHistory.GenerationConfigurationBlock : null;
        ItemGeneratorConfigurationBlock repairBlock = repairItem.HasGenerationHistory()
            ? repairItem.GenerationHistory.GenerationConfigurationBlock : null;
        // The generation configuration blocks are compared only when the stored item has one; when
        // it has none, any item from that generator matches.
        if (targetBlock != null 
            && !targetBlock.Equals(repairBlock))
        {
            return false;
        }

        ItemComponentDurabilityStorage repairDurabilityStorage = repairItem.GetComponent<ItemComponentDurabilityStorage>();
        if(repairDurabilityStorage == null)
        {
            return false;
        }

        // An item already at maximum durability has nothing to repair.
        if(Mathf.Approximately(repairDurabilityStorage.DurabilityValue, repairDurabilityStorage.DurabilityMax))
        {
            return false;
        }

        ItemComponentDurabilityStorage blueprintDurabilityStorage = blueprint.GetComponent<ItemComponentDurabilityStorage>();
        if(blueprintDurabilityStorage == null)
        {
            return false;
        }

        return true;
    }

    public string GetRepairText()
    {
        // The checks run in the same order as CanRepair, so the message names the first condition
        // that blocks a repair.
        if (CraftCompletionTime > 0f)
        {
            return "Cannot repair while crafting";
        }

        ItemObject blueprint = Storage.GetSlot(BLUEPRINT_SLOT);
        if (blueprint == null)
        {
            return "ERROR: missing installed blueprint";
        }

        ItemComponentItemStorage nestedStorage = blueprint.GetComponent<ItemComponentItemStorage>();
        if (nestedStorage == null || nestedStorage.NestedItems[0] == null)
        {
            return "ERROR: missing installed blueprint";
        }


        ItemObject targetItem = nestedStorage.NestedItems[0];
        ItemObject repairItem = Storage.GetSlot(REPAIR_SLOT);
        if (repairItem == null)
        {
            return "Insert matching item";
        }

        if (repairItem.Generator != targetItem.Generator)
        {
            return "Item does not match installed blueprint";
        }

        ItemGeneratorConfigurationBlock targetBlock = targetItem.HasGenerationHistory()
            ? targetItem.GenerationHistory.GenerationConfigurationBlock : null;
        ItemGeneratorConfigurationBlock repairBlock = repairItem.HasGenerationHistory()
            ? repairItem.GenerationHistory.GenerationConfigurationBlock : null;
        if (targetBlock != null
            && !targetBlock.Equals(repairBlock))
        {
            return "Item does not match installed blueprint";
        }

        ItemComponentDurabilityStorage repairDurabilityStorage = repairItem.GetComponent<ItemComponentDurabilityStorage>();
        if (repairDurabilityStorage == null)
        {
            return "Item does not have durability";
        }

        if (Mathf.Approximately(repairDurabilityStorage.DurabilityValue, repairDurabilityStorage.DurabilityMax))
        {
            return "Item has full durability";
        }

        ItemComponentDurabilityStorage blueprintDurabilityStorage = blueprint.GetComponent<ItemComponentDurabilityStorage>();
        if (blueprintDurabilityStorage == null)
        {
            return "ERROR: couldn't find blueprint durability";
        }

        float blueprintWearPerUse = blueprintDurabilityStorage.DurabilityLossSpeed * REPAIR_TO_CRAFT_COST_RATIO;
        // This converts the wear of one full repair into a fraction of the blueprint's maximum
        // durability.
        float blueprintDurabilityPercentPerFullUse = blueprintWearPerUse / blueprintDurabilityStorage.DurabilityMax;


        float maxBlueprintRepairPercentage = Mathf.Min(blueprintDurabilityStorage.DurabilityValue / blueprintWearPerUse, 1f);
        float missingTargetDurabilityPercentage = Mathf.Clamp01(1f - repairDurabilityStorage.GetPercentage());

        float intendedRepairPercentage = missingTargetDurabilityPercentage > maxBlueprintRepairPercentage ? maxBlueprintRepairPercentage : missingTargetDurabilityPercentage;
        // With a repair amount of 25%, wear per use 5 and a blueprint maximum of 100, the text
        // reads 25% item for ceil(0.25 * 0.05 * 100) = 2% blueprint.
        return "Repair " 
            + Mathf.CeilToInt(intendedRepairPercentage * 100) 
            + "% item durability for " 
            + Mathf.CeilToInt(intendedRepairPercentage * blueprintDurabilityPercentPerFullUse * 100)
            + "% blueprint durability";
    }

    public void InvalidateStorage() {
        Storage.Invalidate();
    }
}
