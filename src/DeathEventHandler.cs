/*
 * Raises the OnDeath event once when the linked EntityStats publishes a Die event. Awake
 * subscribes to the stats, and OnNetInstantiate clears the once-only flag so a reused object can
 * fire again.
 */
using UnityEngine;
using UnityEngine.Events;

[SDKScript]
public class DeathEventHandler : MonoBehaviour
{
    public VoidEvent OnDeath;

    public EntityStats Stats;

    private bool _invoked;

    private void Awake()
    {
        if (Stats == null)
        {
            Stats = GetComponent<EntityStats>();
        }

        if (Stats == null)
        {
            Debug.LogWarningFormat("{0}.DeathEventHandler couldn't find EntityStats, will not invoke death events", name);
            return;
        }

        Stats.OnEventPublished += StatsOnEventPublished;
    }

    public void OnNetInstantiate()
    {
        _invoked = false;
    }

    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        IEventTypeEventData eventType = eventData as IEventTypeEventData;
        // The _invoked flag stops repeat Die events from firing OnDeath a second time until
        // OnNetInstantiate resets it.
        if (eventType != null && !_invoked && eventType.EventType == EEntityEventType.Die)
        {
            _invoked = true;
            OnDeath.SafeInvoke();
        }
    }
}
