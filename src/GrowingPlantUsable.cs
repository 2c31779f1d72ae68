/*
 * Makes a server plant gatherable. It shows a Gather prompt blocked as not ripe until the plant's
 * OnRipe event clears the block. A use on a ripe plant rolls LootConfig, gives the items to the
 * user and destroys the plant's network object.
 */
using Oxide.Core;
using UnityEngine;
using System.Collections.Generic;

public class GrowingPlantUsable : BaseUsableDevice
{
    private GrowingPlantServer _plant;
    public LootTree LootConfig;
    private bool _isRipe;

    public void Awake()
    {
        _plant = GetComponent<GrowingPlantServer>();
        _plant.OnRipe.AddListener(OnRipe);
    }

    protected override void OnNetInstantiate()
    {
        _isRipe = false;
        base.OnNetInstantiate();
        DisplayData.InteractionVerb = EInteractionVerb.Gather;
        DisplayData.BlockedReason = EInteractionBlockedReason.NotRipeYet;
        SyncDisplayData(isLight: true);
    }

    private void OnRipe()
    {
        DisplayData.InteractionVerb = EInteractionVerb.Gather;
        DisplayData.BlockedReason = EInteractionBlockedReason.None;
        SyncDisplayData(isLight: true);
        _isRipe = true;
    }

    public override void OnBeginUse(WorldItemInteractServer player)
    {
        if (!_isRipe)
            return;
        
        
        List<ItemObject> loot = LootCalculator.Instance.RollConfig(this.LootConfig, this.gameObject, false);

        // A non-null result from the OnPlantGather hook cancels the gather, and in that case the
        // plant is kept.
        if (Interface.CallHook("OnPlantGather", this, player, loot) != null) return;

        for (int i = 0; i < loot.Count; i++)
        {
            Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(loot[i], player.GetComponent<Inventory>());
        }

        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }
}
