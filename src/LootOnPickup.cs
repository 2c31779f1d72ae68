using System.Collections.Generic;
using Items.ItemGenerationTypes.Loot;
using Items.ItemGenerationTypes.Manager;
using UnityEngine;

/// <summary>
/// Rolls LootConfig once when the spawned object is picked up and gives the result to the picker,
/// spilling what does not fit.
/// </summary>
public class LootOnPickup : HurtMonoBehavior
{
    public LootTree LootConfig { get; set; }

    private bool _looted;

    public void OnNetInstantiate()
    {
        _looted = false;
    }

    public void GiveLoot(Inventory target)
    {
        if (_looted || LootConfig == null || target == null || !uLink.Network.isServer)
        {
            return;
        }
        _looted = true;
        List<ItemObject> items = LootCalculator.Instance.RollConfig(LootConfig, gameObject);
        for (int i = 0; i < items.Count; i++)
        {
            Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(items[i], target);
        }
    }
}
