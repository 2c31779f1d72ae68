/*
 * Trigger zone that, on the server, keeps applying configured effects to the entity stats inside
 * it. Awake turns each effect builder component into a configuration. Trigger enter and exit keep
 * a reference count per stats. Each slow update applies every effect to each tracked stats, and
 * disabling or destroying the zone calls Remove on them.
 */
using System.Collections.Generic;
using System;
using uLink;
using UnityEngine;
using Network = uLink.Network;
using Object = UnityEngine.Object;


public class TimedEffectZone : SlowUpdater
{
    private List<EffectZoneConfiguration> _effects;

    public GameObject Source;

    public bool RunOnClient = true;

    public float Weight = 1f;

    /// <summary>
    /// Counts how many colliders of an entity, direct or through a proxy, are inside; _statsPure
    /// holds the same keys in a list for iteration.
    /// </summary>
    private readonly Dictionary<EntityStats, int> _activeStatsSet = new Dictionary<EntityStats, int>();
    private readonly List<EntityStats> _statsPure = new List<EntityStats>();
    
    #region UNITY

    public void Awake()
    {
        // On clients _effects stays null, and trigger handling and CleanUp return early, so
        // nothing is tracked there.
        if (!Network.isServer)
        {
            return;
        }

        var components = this.GetComponentsByInterface<IEffectZoneBuilder>();
        _effects = new List<EffectZoneConfiguration>();
        for (int i = 0; i < components.Length; i++)
        {
            var effect = (IEffectZoneBuilder) components[i];
            _effects.Add(effect.GetEffect());
            // Once its effect is taken, the builder component is destroyed, leaving only the
            // collected configurations.
            Destroy(components[i]);
        }
    }


    #endregion
    

    public override float SlowUpdate(float tickSizes)
    {
        if (_statsPure.Count == 0)
        {
            return 0f;
        }

        for (int i = 0; i < _statsPure.Count; i++)
        {
            var stats = _statsPure[i];

            // Destroyed stats stay tracked but are skipped.
            if (stats.IsNullOrDestroyed())
            {
                continue;
            }

            for (int e = 0; e < _effects.Count; e++)
            {
                // Each effect gets a new source record placed at the zone's current position.
                var src = new EntityEffectSourceData()
                {
                    EntitySource = Source,
                    HasLocation = true,
                    Location = transform.position
                };

                _effects[e].Effect.Apply(stats, src, EHitboxItem.None, Weight);
            }
        }

        // Cost grows with occupancy: 5 tracked stats give ceil(1.25) = 2.
        return Mathf.Ceil(_statsPure.Count / 4f);
    }
    

    #region Trigger

    public void OnEnable()
    {
        _activeStatsSet.Clear();
        _statsPure.Clear();
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!Network.isServer)
        {
            return;
        }

        var stats = other.gameObject.GetComponent<EntityStats>();
        if (stats != null)
        {
            // A direct EntityStats counts only if it also has a PlayerStatManager; proxies get no
            // such check.
            var pStats = stats.GetComponent<PlayerStatManager>();
            if (pStats == null)
            {
                return;
            }
            AddStats(stats);
            return;
        }

        var proxy = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
        if (proxy != null)
        {
            AddStats(proxy.Stats);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (!Network.isServer)
        {
            return;
        }


        var stats = other.gameObject.GetComponent<EntityStats>();
        if (stats != null)
        {
            // Exit skips the player check, since RemoveStats ignores stats that were never added.
            RemoveStats(stats);
            return;
        }

        var proxy = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
        if (proxy != null)
        {
            RemoveStats(proxy.Stats);
        }
    }

    public void AddStats(EntityStats stats)
    {
        // The zone never affects stats on its own object.
        if (stats.gameObject == gameObject)
        {
            return;
        }
         
        int count;
        if (_activeStatsSet.TryGetValue(stats, out count))
        {
            _activeStatsSet[stats] = ++count;
        }
        else
        {
            _activeStatsSet[stats] = 1;
            _statsPure.Add(stats);
        }
    }

    public void RemoveStats(EntityStats stats)
    {
        int count;
        if (_activeStatsSet.TryGetValue(stats, out count))
        {
            count--;
            // An entity that entered through two colliders has count 2; its first exit lowers it
            // to 1, and only the second removes it from both collections.
            if (count == 0)
            {
                _activeStatsSet.Remove(stats);
                _statsPure.Remove(stats);
            }
            else
            {
                _activeStatsSet[stats] = count;
            }
        }
    }
    #endregion

    private void OnDisable()
    {
        CleanUp();
    }

    public override void OnNetDestroy()
    {
        base.OnNetDestroy();
        CleanUp();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        CleanUp();
    }


    private void CleanUp()
    {
        // Calls Remove for every effect on each tracked stats that is still present, then empties
        // both collections.
        if (Network.isServer)
        {
            for (int i = 0; i < _statsPure.Count; i++)
            {
                var s = _statsPure[i];
                if (s != null)
                {
                    for (int e = 0; e < _effects.Count; e++)
                    {
                        _effects[e].Effect.Remove(s, EHitboxItem.None);
                    }
                }
            }

            _activeStatsSet.Clear();
            _statsPure.Clear();

        }
    }
}
