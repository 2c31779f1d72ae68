/*
 * Yields loot once, on the server, when the node's Die event fires, and then destroys the
 * networked object. The killer's inventory receives the items when it is within
 * MaxAutocollectDistance or when the hit forces auto-collect; otherwise the items spawn at the
 * node, offset by _centerOfMassPoint. If the killer has the PovertyJuice binary effect, every
 * non-amber item is removed and destroyed, and each amber stack is doubled with about an even
 * chance.
 */
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;

public class ResourceNodeOneRoll : HurtMonoBehavior
{
    private EntityStats _stats;

    public LootTree LootConfig;

    public float MaxAutocollectDistance = 5;



    public Vector3 _centerOfMassPoint;

    private void Awake()
    {
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += _stats_OnEventPublished;
    }

    void _stats_OnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
        if (eventTypeEventData == null) return;

        if (!uLink.Network.isServer) return;

        if (eventTypeEventData.EventType == EEntityEventType.Die)
        {
            Inventory inv = null;
            bool autocollect = false;
            bool blockAmberDrop = false;
            // Without an entity source, inv stays null and every item drops in the world.
            if (sourceData.EntitySource != null)
            {
                inv = sourceData.EntitySource.GetComponent<Inventory>();

                if (inv != null)
                    autocollect = Vector3.Distance(inv.transform.position, transform.position) < MaxAutocollectDistance || sourceData.ForceAutoCollect;

                EntityReferenceCache cache = EntityReferenceCache.GetByTransform(sourceData.EntitySource.transform);
                if (cache != null)
                    blockAmberDrop = cache.Stats.HasBinaryEffect(RuntimeAssetManager.Instance.RefList.EntityEffectDatabase.PovertyJuiceBinaryEffect);
            }

            List<ItemObject> rolledItems = LootCalculator.Instance.RollConfig(LootConfig, gameObject);

            // The hook sees the full roll before any amber filtering.
            Interface.CallHook("OnDispenserGather", sourceData.EntitySource, this, rolledItems);

            ItemGeneratorAsset amberItem = RuntimeAssetManager.Instance.RefList.AmberItem;
            if (blockAmberDrop)
            {
                for (int i = 0; i < rolledItems.Count; i++)
                {
                    ItemObject item = rolledItems[i];
                    if (item.Generator != amberItem)
                    {
                        // The index is stepped back after removal: when index 2 of 5 is removed,
                        // the old index 3 moves to 2 and is visited next.
                        rolledItems.RemoveAt(i);
                        i--;

                        GlobalItemManager.Instance.DestroyItem(item);
                    }
                    else
                    {
                        // Adding its own size doubles the stack, so 10 becomes 20.
                        if (UnityEngine.Random.value > 0.5)
                            item.AddStackSize(item.StackSize);
                    }
                }
            }

            for (int i = 0; i < rolledItems.Count; i ++)
            {
                // Auto-collect applies only when the killer's Inventory was found.
                if (inv != null && autocollect)
                {
                    GlobalItemManager.Instance.GiveItemWithSpill(rolledItems[i], inv);
                }
                else
                {
                    GlobalItemManager.SpawnWorldItemNice(rolledItems[i], this.transform.position + _centerOfMassPoint);
                }
            }

            // destroy ourselves after this
            this.Invoke("DestroyMe", 0.01f);
        }
    }

    public void DestroyMe()
    {
        HNetworkManager.Instance.NetDestroy(transform.GetComponentInAncestors<HNetworkView>());
    }

    /// <summary>
    /// Editor drawing: an icon one unit above the node and a wire box centered on the first child
    /// collider's bounds.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position + Vector3.up, "pickaxe.png");

        var colider = GetComponentInChildren<Collider>();

        var bounds = colider.bounds;

        Gizmos.DrawWireCube(bounds.center, colider.bounds.extents);
    }
}
