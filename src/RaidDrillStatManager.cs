/*
 * Tracks whether a raid drill is destroyed and runs its delayed explosion from the load-balanced
 * slow update. Events from the drill's stats end its life. Dying or disassembly despawns the
 * drill, drops its inventory and destroys it on the network. An explode event starts a burning
 * countdown that SlowUpdate runs down before spawning an explosion and destroying the drill.
 */
using UnityEngine;

/// <summary>
/// Handles destroyed state of the Raid Drill, and triggers slowupdate based explosions from server
/// </summary>
public class RaidDrillStatManager : SlowUpdater
{
    /// <summary>
    /// Starts true so stat events are ignored until NetworkStart, run from
    /// SlowUpdater.OnNetInstantiate, marks the drill alive.
    /// </summary>
    public bool Dead = true;
    public GameObject ExplosionPrefab;

    RaidDrillMachineServer _raidDrill;

    EntityStats _stats;

    public EntityBinaryEffect BurningEffect;

    public bool Exploding;
    float _timeTilExplosion;

    public ExplosionConfiguration ExplosionConfiguration;

    public float ExplosionTime = 30;

    public void Awake()
    {
        _raidDrill = GetComponent<RaidDrillMachineServer>();

        _stats = GetComponent<EntityStats>();

        if (_stats == null)
        {
            Debug.LogError("Failed to find stats on item " + name, this);
            return;
        }

        _stats.OnEventPublished += StatsOnEventPublished;
    }

    public override void NetworkStart()
    {
        Dead = false;
        Exploding = false;
        // float.MaxValue keeps the countdown from reaching zero before an explode event sets a
        // real time.
        _timeTilExplosion = float.MaxValue;
    }

    void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData = null)
    {
        if (Dead)
        {
            return;
        }

        //handle any event core handling here for per entity item handling
        IEventTypeEventData damageEventData = eventData as IEventTypeEventData;

        if (damageEventData == null)
            return;

        // Any of the three ending events sets Dead, so later events are ignored.
        if(damageEventData.EventType == EEntityEventType.Die || damageEventData.EventType == EEntityEventType.Disassembled || damageEventData.EventType == EEntityEventType.Explode)
        {
            Dead = true;
            if (damageEventData.EventType == EEntityEventType.Disassembled || damageEventData.EventType == EEntityEventType.Die)
            {
                _raidDrill.Despawn();
                Inventory inventory = gameObject.GetComponent<Inventory>();
                if (inventory != null)
                {
                    inventory.DropAll();
                }

                HNetworkManager.Instance.NetDestroy(this.networkView);
            }
            if (damageEventData.EventType == EEntityEventType.Explode)
            {
                Exploding = true;
                _timeTilExplosion = ExplosionTime;
                // Burning is added with -1 and float.MaxValue as its arguments.
                _stats.AddBinaryEffect(BurningEffect, -1, float.MaxValue);
            }
            
        }
    }

    /// <summary>
    /// Counts down by the tick size passed in each slow update; with ExplosionTime 30 and ticks of
    /// 1, the explosion fires on the thirtieth tick. It spawns at ExplosionOffset rotated by the
    /// drill's rotation.
    /// </summary>
    public override float SlowUpdate(float tickSizes)
    {
        if (!Exploding)
            return 0;

        _timeTilExplosion -= tickSizes;
        if (_timeTilExplosion <= 0)
        {
            GameObject explosionGO = HNetworkManager.Instance.NetInstantiate(ExplosionPrefab.GetComponent<NetworkInstantiateConfig>(), 
                transform.position + transform.rotation * ExplosionConfiguration.ExplosionOffset, transform.rotation, GameManager.GetSceneTime());
            IExplosion explosion = explosionGO.GetComponentByInterface<IExplosion>();
            explosion.SetData(ExplosionConfiguration);
            explosion.Explode();
            HNetworkManager.Instance.NetDestroy(this.networkView);

            // Returns 5 after exploding and 0 otherwise, back to the load balancer.
            return 5;
        }
        return 0;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _stats.OnEventPublished -= StatsOnEventPublished;
    }
}
