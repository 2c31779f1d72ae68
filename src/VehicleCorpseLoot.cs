/*
 * On the server, turns a vehicle into a loot drop the first time its stats publish a Disassembled
 * event. It rolls the loot table, runs the Oxide OnVehicleLootDrop hook with the drops, and fills
 * a new drop container with those items and the vehicle's own inventory. The vehicle is then
 * network-destroyed, and the Dead flag stops a repeat.
 */
using Oxide.Core;
using UnityEngine;

public class VehicleCorpseLoot : SlowUpdater
{
    public LootTree LootConfig;

    private EntityStats _stats;
    [HideInInspector]
    public bool Dead;

    private void Awake()
    {
        _stats = GetComponent<EntityStats>();
    }

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        // Dead is cleared so a newly instantiated vehicle can drop loot again.
        Dead = false;
        if (_stats != null)
            _stats.OnEventPublished += StatsOnEventPublished;
    }

   
        
    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        if(!(eventData is IEventTypeEventData))
        {
            return;
        }

        if ( !Dead && uLink.Network.isServer &&
             ((IEventTypeEventData)eventData).EventType == EEntityEventType.Disassembled)
        {
            Dead = true;
            var drops = LootCalculator.Instance.RollConfig(LootConfig,false).ToArray();
            Interface.CallHook("OnVehicleLootDrop", gameObject, drops);
            Inventory dropCache = InventoryUtilities.CreateDropCache(transform.position,transform.rotation);
            // Capacity is set to 70 while filling and trimmed afterwards to fit the contents.
            dropCache.SetCapacity(70);
            for (var i = 0; i < drops.Length; i++)
            {
                dropCache.GiveItemServer(drops[i], 0);    
            }

            GetComponent<Inventory>().GiveAllTo(dropCache, true);
            dropCache.TrimCapacity();

            // Destroyed only after the items have been moved out of the vehicle inventory.
            Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
        }
    }
}
