/*
 * When the rock's EntityStats publishes a Die event, the rock rolls its loot table and shows the
 * roll to Oxide plugins through a hook. It then throws each dropped item out from its own
 * position.
 */
using System.Linq;
using Oxide.Core;
using UnityEngine;

public class ExplodableMiningRock : HurtMonoBehavior
{
    public GameObject Effects;
    public LootTree LootConfig;
    public float ExplodeStrength = 10f;

    private Collider _collider;
    public LayerMask Mask;

    private void Awake()
    {
        EntityStats stats = GetComponent<EntityStats>();
        stats.OnEventPublished += StatsOnOnEventPublished;

        _collider = GetComponent<Collider>();
    }

    private void StatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        IEventTypeEventData typeEventData = eventData as IEventTypeEventData;
        // Only the Die event triggers the explosion; every other published event is ignored.
        if(typeEventData != null && typeEventData.EventType == EEntityEventType.Die)
        {
            DoExplode();
        }
    }

    private void DoExplode()
    {
        // Calculate drops
        var drops = LootCalculator.Instance.RollConfig(LootConfig, gameObject, false).ToList();

        // Plugin hook
        Interface.CallHook("OnMiningRockExplode", gameObject, this, drops);

        // Drop items
        for (int i = 0; i < drops.Count; i++)
        {
            // Each component is drawn from 0 to 1 and the vector is then normalised, so each item
            // gets its own unit direction.
            Vector3 direction = new Vector3(Random.value, Random.value, Random.value);
            direction = direction.normalized;

            // The hook receives this same List, so the items spawned here are whatever it holds
            // once the hook returns; each item starts one unit from the centre and moves at a
            // speed of up to ExplodeStrength.
            GlobalItemManager.SpawnWorldItem(drops[i], transform.position + direction, direction * Random.value * ExplodeStrength, true);
        }
    }

    /// <summary>
    /// Casts down from the height of the collider's bounds top, measured above the position, over
    /// twice that height on Mask; it returns the rock's own position when the cast hits nothing.
    /// </summary>
    private Vector3 GetDropLocation()
    {
        float height;
        var bounds = _collider.bounds;
        height = bounds.max.y;
        RaycastHit raycastHit;
        if(!Physics.Raycast(transform.position + (Vector3.up * height), Vector3.down, out raycastHit, height * 2f, Mask))
            return transform.position;

        return raycastHit.point;
    }
}
