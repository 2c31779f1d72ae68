/*
 * Tears down a networked machine when its entity stats report that it died, was disassembled or
 * exploded. Awake subscribes StatsOnEventPublished to the EntityStats component and OnDestroy
 * unsubscribes it. Dead starts true and only OnNetInstantiate clears it, so events published
 * before then are ignored. Disassembly refunds an item and a fatal Explode event spawns a
 * networked explosion. Each fatal path calls DropAll on the machine's Inventory when it has one
 * and then network-destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using Lansatia;

namespace Lansatia.Game
{
    public class MachineStatManager:HurtMonoBehavior
    {

        /// <summary>
        /// Starts true so stat events are ignored until OnNetInstantiate marks the machine alive,
        /// and is set back to true by the first fatal event so that later events are ignored.
        /// </summary>
        public bool Dead = true;
        public GameObject ExplosionPrefab;
        /// <summary>
        /// Item created on disassembly; if unset, disassembly only logs a warning and no refund is
        /// made.
        /// </summary>
        public ItemGeneratorStaticAsset RefundItem;
        public int RefundAmount = 1;
        private EntityStats _stats;
        public ExplosionConfiguration ExplosionConfiguration;
        /// <summary>
        /// Slot indices in the machine's Inventory whose items are moved into the refund item's
        /// storage instead of being dropped; used only when the refund goes into the source
        /// entity's Inventory.
        /// </summary>
        public List<int> ReturnSlotsOnDisassemble;

        public void Awake()
        {
            _stats = GetComponent<EntityStats>();
            // Without EntityStats nothing is subscribed, so this machine never reacts to fatal
            // events.
            if (_stats == null)
            {
                Debug.LogError("Failed to find stats on item " + name, this);
                return;
            }
            _stats.OnEventPublished += StatsOnEventPublished;
        }

        private void OnNetInstantiate()
        {
            Dead = false;
        }

        /// <summary>
        /// Acts only on event data implementing IEventTypeEventData with type Die, Disassembled or
        /// Explode; sourceData is the optional causing entity and decides where a disassembly
        /// refund goes.
        /// </summary>
        private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData = null)
        {
            if (Dead)
                return;

            IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
            if (eventTypeEventData == null)
                return;

            if (eventTypeEventData.EventType == EEntityEventType.Die || eventTypeEventData.EventType == EEntityEventType.Disassembled || eventTypeEventData.EventType == EEntityEventType.Explode)
            {
                // Set before any side effects so that another fatal event published during
                // teardown returns at the Dead check.
                Dead = true;

                if (eventTypeEventData.EventType == EEntityEventType.Disassembled)
                {
                    //refund the components used to make it!
                    if (RefundItem)
                    {
                        //and drop it, or give it to sourceData
                        if (sourceData != null && sourceData.EntitySource != null)
                        {
                            // The refund goes straight to the source only if it has an Inventory;
                            // otherwise control falls through to spawning the refund in the world
                            // at the machine's position.
                            Inventory inventory = sourceData.EntitySource.GetComponent<Inventory>();
                            if (inventory != null)
                            {
                                ItemObject itemObject = Singleton<GlobalItemManager>.Instance.CreateItem(RefundItem, RefundAmount);
                                ItemComponentItemStorage storage = itemObject.GetComponent<ItemComponentItemStorage>(false);
                                Inventory machineInventory = gameObject.GetComponent<Inventory>();
                                if (machineInventory != null)
                                {
                                    if (storage != null && ReturnSlotsOnDisassemble != null)
                                    {
                                        // Empty (null) slots are skipped, and each occupied listed
                                        // slot is removed from the machine first so the DropAll
                                        // below does not also drop it.
                                        for (int i = 0; i < ReturnSlotsOnDisassemble.Count; i++)
                                        {
                                            ItemObject check = machineInventory.GetSlot(ReturnSlotsOnDisassemble[i]);
                                            if (check != null)
                                            {
                                                InventoryUtilities.RemoveItem(machineInventory, check);
                                                storage.GiveItem(check, itemObject, true);
                                            }
                                        }

                                    }

                                    // The remaining items are dropped here because the return
                                    // below skips the shared drop and destroy at the end of the
                                    // method.
                                    machineInventory.DropAll(null, false, -1f);
                                }

                                // Hands the refund, now holding any moved slot items, to the
                                // source's Inventory through GiveItemWithSpill.
                                Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(itemObject, inventory); 
                                Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
                                return;
                            }
                        }

                        // Reached when there is no source entity or it has no Inventory; listed
                        // slot items are not moved on this path, so they leave with the DropAll
                        // below.
                        GlobalItemManager.SpawnWorldItemNice(Singleton<GlobalItemManager>.Instance.CreateItem(RefundItem, RefundAmount), transform.position, true);
                    }
                    else
                    {
                        Debug.LogWarning("Machine RefundItem not configure on " + this, this);
                    }
                }

                if (eventTypeEventData.EventType == EEntityEventType.Explode)
                {
                    //explode this!
                    GameObject pitGameObject = Singleton<HNetworkManager>.Instance.NetInstantiate(ExplosionPrefab.GetComponent<NetworkInstantiateConfig>(), transform.position + transform.rotation*ExplosionConfiguration.ExplosionOffset, transform.rotation, GameManager.GetSceneTime(), (ushort)65535);
                    IExplosion explosion = pitGameObject.GetComponentByInterface<IExplosion>();
                    // SetData comes before Explode so the blast uses this machine's
                    // ExplosionConfiguration.
                    explosion.SetData(ExplosionConfiguration);
                    explosion.Explode();
                }

                // Shared teardown for Die, Explode, and disassembly without a source Inventory.
                Inventory ownInventory = gameObject.GetComponent<Inventory>();
                if (ownInventory != null)
                {
                    ownInventory.DropAll(null, false, -1f);
                }
                Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
            }
        }

        public void OnDestroy()
        {
            // _stats is null when Awake found no EntityStats, and in that case nothing was
            // subscribed.
            if (_stats != null)
                _stats.OnEventPublished -= StatsOnEventPublished;
        }

    }
}
