/*
 * Hurts players through a fluid damage effect whose amount is set from HitDamage in Awake. Damage
 * is dealt when a player enters this object's trigger, and in return when this object's own
 * EntityStats publishes a Damaged event whose source is a GameObject. Only objects that carry both
 * a PlayerStatManager and EntityStats are hit. OnNetInstantiate hides EffectZone and disables the
 * OnRipe colliders, and OnRipe turns them all back on.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class MedusaVineServer : HurtMonoBehavior
{
    public float HitDamage = 10;
    public GameObject EffectZone;

    private EntityStats _stats;
    private EntityEffectFluid _damageEffect;

    public List<Collider> OnRipeColliders;

    private void Awake()
    {
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += StatsOnOnEventPublished;

        // The effect is built once, so changing HitDamage after Awake does not change the damage
        // dealt.
        _damageEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage,
                                              EEntityEffectFluidModifierType.AddValueWithMods,
                                              HitDamage,
                                              0);
    }

    private void OnTriggerEnter(Collider other)
    {
        DamageStats(other.gameObject);
    }

    void StatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        // Events that do not carry an event type are ignored, as are all types other than Damaged.
        var eventType = eventData as IEventTypeEventData;

        if (eventType == null
            || eventType.EventType != EEntityEventType.Damaged)
        {
            return;
        }

        if (sourceData.EntitySource == null)
        {
            return;
        }

        DamageStats(sourceData.EntitySource);
    }

    private void DamageStats(GameObject go)
    {
        // Objects that are not players return silently. A player without EntityStats logs an error
        // and takes no damage.
        var pstat = go.GetComponent<PlayerStatManager>();

        if (pstat == null)
        {
            return;
        }

        var entityStats = go.GetComponent<EntityStats>();

        if (entityStats == null)
        {
            Debug.LogError("MedusaVineServer: Found player stat manager but no entity stats!");
            return;
        }

        // The damage is credited to this object and to its position at the moment of the hit.
        EntityEffectSourceData sourceData = new EntityEffectSourceData
                                            {
                                                EntitySource = gameObject,
                                                HasLocation = true,
                                                Location = transform.position,
                                            };

        _damageEffect.Apply(entityStats,
                            sourceData);
    }

    public void OnNetInstantiate()
    {
        EffectZone.SetActive(false);

        for (int i = 0; i < OnRipeColliders.Count; i++)
        {
            OnRipeColliders[i].enabled = false;
        }
    }

    public void OnRipe()
    {
        EffectZone.SetActive(true);

        for (int i = 0; i < OnRipeColliders.Count; i++)
        {
            OnRipeColliders[i].enabled = true;
        }
    }
}
