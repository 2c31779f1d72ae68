/*
 * Server side of a poison trap. When triggered, it applies a toxin effect to the entity whose
 * collider set it off, if that entity is within EffectDistance. It also spawns the networked
 * TrapPoisonPrefab at its position plus Offset, and when DestroyOnTrigger is set it
 * network-destroys itself after a short random delay. It fires when TrapTriggerServer calls
 * TriggerTrap, or when its own EntityStats publishes a PickedUp event while it is not
 * Invulnerable. A Disassembled event only schedules the destruction. A trap that is not destroyed
 * on trigger re-arms once TriggerCooldown seconds of server time have passed since its last
 * trigger.
 */
using System.Collections;
using uLink;
using UnityEngine;

public class PoisonTrapServer : HurtMonoBehavior, ITrap
{
    private WaitForSeconds _destroyWaiter;
    private EntityStats _stats;

    public bool Invulnerable;

    public Vector3 Offset;
    public NetworkInstantiateConfig TrapPoisonPrefab;
    public Vector3 SpawnRotation;
    public bool Triggered;

    private EntityEffectFluid _poisonEffect;

    public float DestroyDelay = 0.5f;

    public bool DestroyOnTrigger = true;

    public float TriggerCooldown = 30.0f;

    private double _lastTrigger = -30.0;

    public float PoisonAmount = 15.0f;

    public float EffectDistance = 3f;

    public void OnNetInstantiate()
    {
        Triggered = false;
        // Network instantiation clears the trigger state in the same way OnEnable does, and also
        // resets the last-trigger time.
        _lastTrigger = -30.0;
    }

    public void TriggerTrap(Collider other)
    {
        // Re-arming applies only to traps that survive their trigger. With a cooldown of 30, a
        // trap triggered at server time 100 fires again for a call at 131, but ignores a call at
        // 120.
        if (DestroyOnTrigger == false && Triggered && _lastTrigger + TriggerCooldown < NetworkTime.serverTime)
        {
            Triggered = false;
        }

        if (Triggered)
        {
            return;
        }

        // Set before any effect is applied, so further calls within the cooldown return early.
        Triggered = true;
        _lastTrigger = NetworkTime.serverTime;

        if (other != null)
        {
            var entityStats = other.transform.GetComponentInAncestors<EntityStats>();

            var distance = Vector3.Distance(entityStats.transform.position, transform.position);
            // Only an entity whose stats object lies within EffectDistance (3 by default) of the
            // trap is poisoned; the prefab below spawns either way.
            if (distance < EffectDistance)
            {
                var effectSource = new EntityEffectSourceData
                {
                    EntitySource = gameObject, HasLocation = true, Location = transform.position
                };

                _poisonEffect.Apply(entityStats, effectSource, EHitboxItem.None, 1f);
            }
        }

        // Spawned even when other is null, so a trigger without a collider still releases the
        // poison prefab.
        Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, TrapPoisonPrefab,
            transform.position + Offset, Quaternion.Euler(SpawnRotation), GameManager.GetSceneTime(), ushort.MaxValue, false);

        if (DestroyOnTrigger)
        {
            StartCoroutine(DelayedDestroy());
        }
    }

    private void OnEnable()
    {
        Triggered = false;
    }

    private IEnumerator DelayedDestroy()
    {
        yield return _destroyWaiter;
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    private void Awake()
    {
        // DestroyDelay is scaled once by a random value between 0 and 1, so the default 0.5 gives
        // a wait somewhere between 0 and 0.5 seconds. Changing DestroyDelay after Awake has no
        // effect.
        _destroyWaiter = new WaitForSeconds(DestroyDelay * UnityEngine.Random.value);
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += EntityStatsOnOnEventPublished;
        // The effect is built once and gets the value PoisonAmount has at Awake time.
        _poisonEffect = new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Toxin,
            EEntityEffectFluidModifierType.AddValueWithMods, PoisonAmount, 0.0f, false, true, true, float.MinValue,
            float.MaxValue);
    }

    private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        var typeEventData = eventData as IEventTypeEventData;

        if (typeEventData != null && typeEventData.EventType == EEntityEventType.PickedUp && Invulnerable == false)
        {
            // Passes the collider found on the picking entity or one of its ancestors to the same
            // path TrapTriggerServer uses.
            TriggerTrap(sourceData.EntitySource.transform.GetComponentInAncestors<Collider>());
        }

        // Disassembly removes the trap without triggering it, whatever the Invulnerable setting.
        if (typeEventData != null && typeEventData.EventType == EEntityEventType.Disassembled)
        {
            StartCoroutine(DelayedDestroy());
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes so the stats event no longer calls into this destroyed component.
        _stats.OnEventPublished -= EntityStatsOnOnEventPublished;
    }
}
