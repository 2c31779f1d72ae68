/*
 * Turns Mined events from the node's EntityStats into loot on the server. Each hit adds its value
 * to a counter. In RollPerHit mode every hit rolls once; otherwise the node rolls once per
 * MineHealthPerRoll of accumulated damage and carries the remainder. Items go to the miner's
 * inventory when the miner is close enough and otherwise spawn in the world. A Die event schedules
 * net destruction unless the node is Indestructable.
 */
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;

public class ResourceNode : HurtMonoBehavior
{
    public float MineHealthPerRoll = 100;

    public bool RollPerHit;

    public float MaxAutocollectDistance = 4;
    public LootTree LootConfig;

    public bool Indestructable;
    private float _healthTillNextRoll;
    private EntityStats _stats;

    private void Start()
    {
        this._stats = base.GetComponent<EntityStats>();
        this._stats.OnEventPublished += _stats_OnEventPublished;

        this._healthTillNextRoll = MineHealthPerRoll;
    }

    private void _stats_OnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        IEventTypeEventData eventTypeEventData = eventData as IEventTypeEventData;
        if (eventTypeEventData == null) return;

        if (!uLink.Network.isServer) return;

        if (eventTypeEventData.EventType == EEntityEventType.Mined)
        {
            Vector3 position = transform.position + Vector3.up*3.0f;
            Vector3 normal = Vector3.up;
            // With no source data, a hit counts as -1 and loot appears three units above the node.
            float mineDamage = -1.0f;

            GameObject sourceObject = null;
            if (sourceData != null)
            {
                position = sourceData.Location;
                normal = sourceData.Normal;
                mineDamage = sourceData.Value;

                sourceObject = sourceData.EntitySource;
            }



            // Hit values are added, so damage lowers the counter: starting at 100 with
            // MineHealthPerRoll 100, a hit of -250 gives -150, which rolls twice (-50, then 50)
            // and carries 50 to the next hit.
            _healthTillNextRoll += mineDamage;

            int spawnedCount = 0;
            // Exactly one roll per hit whatever its value; the counter is still raised afterwards.
            if (RollPerHit)
            {
                GenerateItems(position, normal, ref spawnedCount, sourceObject);

                _healthTillNextRoll += MineHealthPerRoll;
            }
            else
            while (_healthTillNextRoll < 0)
            {
                GenerateItems(position, normal, ref spawnedCount, sourceObject);

                _healthTillNextRoll += MineHealthPerRoll;
            }
        }

        else if (eventTypeEventData.EventType == EEntityEventType.Die && !Indestructable)
        {
            this.Invoke("DestroyMe", 0.1f);
        }
    }

    private void GenerateItems(Vector3 position, Vector3 normal, ref int spawnedCount, GameObject sourceObject)
    {
        List<ItemObject> rolledItems = LootCalculator.Instance.RollConfig(LootConfig, gameObject);

        Inventory sourceInv = null;
        if (sourceObject != null)
        {
            sourceInv = sourceObject.GetComponent<Inventory>();
        }

        // The Oxide hook receives the rolled list before any item is handed out.
        Interface.CallHook("OnDispenserGather", sourceObject, this, rolledItems);

        for (int index = 0; index < rolledItems.Count; index++)
        {
            // Distance is measured from the hit point, not the node; if GiveItemServer returns
            // false, the item is spawned in the world instead.
            if (sourceInv != null && Vector3.Distance(sourceInv.transform.position, position) < MaxAutocollectDistance && sourceInv.GiveItemServer(rolledItems[index]))
            {

            }
            else
            {
                GlobalItemManager.SpawnWorldItemNice(rolledItems[index], position);
            }

            // Counts every item, whether it was given or dropped.
            spawnedCount += 1;
        }
    }

    public void DestroyMe()
    {
        // Destroys the nearest HNetworkView up the hierarchy, which removes the whole networked
        // object.
        HNetworkManager.Instance.NetDestroy(transform.GetComponentInAncestors<HNetworkView>());
    }
}
