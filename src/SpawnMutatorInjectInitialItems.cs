/*
 * On the server, rolls a loot tree and puts the resulting items into the target's Inventory. It
 * raises capacity for the fill and trims it afterwards.
 */
using System.Collections.Generic;

using UnityEngine;

using ParadoxNotion.Design;

[Name("Inject Initial Items")]
public class SpawnMutatorInjectInitialItems : SpawnMutatorBase
{
    public LootTree Value;
    public bool CanFillReadOnly = false;
    public bool TrimCapacity = true;
    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        if (Value == null || !uLink.Network.isServer)
            return;

        // Skipped while a save is loading or when the game state is not Hosting, so items are
        // injected only for live spawns.
        if (GameSerializer.Instance.IsLoading || GameManager.Instance.GameState != EGameState.Hosting)
        {
            return;
        }

        Inventory inventory = go.GetComponent<Inventory>();
        if (inventory == null)
            return;

        // The roll result is copied into a list. An empty roll returns before capacity is touched.
        List<ItemObject> result = new List<ItemObject>(LootCalculator.Instance.RollConfig(Value, sourceData, false));
        if(result.Count < 1)
        {
            return;
        }

        // Capacity is maxed before any item is given and trimmed after all of them. With
        // CanFillReadOnly, items go through GiveItemServer across slots 0 to Capacity; otherwise
        // GiveItemWithSpill places them.
        inventory.SetMaxCapacity();
        for (int i = 0; i < result.Count; i++)
        {
            if (CanFillReadOnly)
            {
                inventory.GiveItemServer(result[i], 0, inventory.Capacity, true, true);
            }
            else
            {
                GlobalItemManager.Instance.GiveItemWithSpill(result[i], inventory);
            }
        }

        inventory.TrimCapacity();
    }
}
