/*
 * Server side of a one-shot spawner trap. On its first trigger it network-instantiates
 * SpawnedPrefab at its position plus Offset with SpawnRotation, and when DestroyOnTrigger is set
 * it network-destroys itself after DestroyDelay seconds. It fires when TrapTriggerServer calls
 * TriggerTrap, or when its own EntityStats publishes a PickedUp event while it is not
 * Invulnerable.
 */
using System.Collections;
using uLink;
using UnityEngine;

public class SpawnerTrapServer : HurtMonoBehavior, ITrap
{
    private WaitForSeconds _destroyWaiter;
    private EntityStats _stats;

    public bool Invulnerable;

    public Vector3 Offset;
    public NetworkInstantiateConfig SpawnedPrefab;
    public Vector3 SpawnRotation;
    public bool Triggered;

    public float DestroyDelay = 0.5f;

    public bool DestroyOnTrigger = true;

    public void TriggerTrap(Collider other)
    {
        // There is no cooldown here; once Triggered is set, only OnEnable clears it, so every
        // later call returns at once.
        if (Triggered)
        {
            return;
        }

        Triggered = true;

        Singleton<HNetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, SpawnedPrefab,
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
        // Built once from the DestroyDelay value at Awake; later changes to DestroyDelay don't
        // apply.
        _destroyWaiter = new WaitForSeconds(DestroyDelay);
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += EntityStatsOnOnEventPublished;
    }

    private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        var typeEventData = eventData as IEventTypeEventData;

        if (typeEventData != null && typeEventData.EventType == EEntityEventType.PickedUp && Invulnerable == false)
        {
            // The collider argument goes unused on this path, so null is passed.
            TriggerTrap(null);
        }
    }

    private void OnDestroy()
    {
        _stats.OnEventPublished -= EntityStatsOnOnEventPublished;
    }
}
