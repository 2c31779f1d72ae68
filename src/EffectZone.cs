/*
 * Applies a list of entity effects to entities whose colliders touch this trigger, on the server
 * only, and removes them when the entity fully leaves or the zone is disabled or destroyed. Entry
 * and exit are reference-counted per EntityStats, so an entity with several colliders, or one
 * reached through EntityStatsTriggerProxy, is affected once. CurrentStats mirrors the counted keys
 * so cleanup can walk them.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[SDKScript]
public class EffectZone : HurtMonoBehavior {

    public float Weight = 1.0f;
    public bool RunOnClient = true;
    
	[NonSerialized]
    public List<EffectZoneConfiguration> Effects;

    public List<EntityStats> CurrentStats { get; private set; }

    /// <summary>
    /// Maps each entity inside the zone to the number of its colliders currently inside.
    /// </summary>
    private readonly Dictionary<EntityStats, int> _activeStatsSet;

    /// <summary>
    /// The collections are built in the constructor so they exist before Awake or any trigger
    /// callback runs.
    /// </summary>
    public EffectZone() {
        _activeStatsSet = new Dictionary<EntityStats, int>();
        CurrentStats = new List<EntityStats>();
    }

    public void Awake() {
        Rebuild();
    }

    private void Rebuild() {
        Component[] components = this.GetComponentsByInterface<IEffectZoneBuilder>();
        Effects = new List<EffectZoneConfiguration>();

        for (int i = 0; i < components.Length; i++) {
            IEffectZoneBuilder builder = (IEffectZoneBuilder)components[i];
            EffectZoneConfiguration effectConfiguration = builder.GetEffect();
            // Builders whose effect is null are skipped with a warning, so the later loops don't
            // call into a null effect.
            if (effectConfiguration.Effect != null) {
                Effects.Add(effectConfiguration);
            }
            else {
                Component comp = builder as Component;
                Debug.LogWarning("Failed to load IEntityEffect from IEffectZoneBuilder " + comp.name, comp);
            }
        }
    }

    public void OnNetInstantiate() {
        _activeStatsSet.Clear();
        CurrentStats.Clear();
    }

    public void OnTriggerEnter(Collider other) {
        if (uLink.Network.isServer == false) {
            return;
        }

        // An EntityStats on the collider itself is used first; otherwise a proxy supplies its
        // Stats.
        EntityStats a = other.gameObject.GetComponent<EntityStats>();

        if (a != null) {
            AddStats(a);
            return;
        }

        EntityStatsTriggerProxy trigger = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
        if (trigger != null) {
            AddStats(trigger.Stats);
        }
    }

    public void OnTriggerExit(Collider other) {
        if (uLink.Network.isServer == false) {
            return;
        }

        EntityStats a = other.gameObject.GetComponent<EntityStats>();

        if (a != null) {
            RemoveStats(a);
            return;
        }

        EntityStatsTriggerProxy trigger = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
        if (trigger != null) {
            RemoveStats(trigger.Stats);
        }
    }

    public void AddStats(EntityStats stats) {
        int counter;
        // Only an entity's first collider applies the effects; later ones just raise the count, so
        // two colliders give a count of 2.
        if (_activeStatsSet.TryGetValue(stats, out counter)) {
            _activeStatsSet[stats] = counter + 1;
        } else {

            _activeStatsSet[stats] = 1;

            for (int i = 0; i < Effects.Count; i++) {
                Effects[i].Effect.Apply(stats, EHitboxItem.None, Weight);
            }

            CurrentStats.Add(stats);
        }
    }

    public void RemoveStats(EntityStats stats) {
        int counter;
        // Entities not in the set are ignored; effects come off only when the count reaches 0, so
        // with a count of 2 the first exit just stores 1.
        if (_activeStatsSet.TryGetValue(stats, out counter)) {
            counter--;
            if (counter == 0) {
                _activeStatsSet.Remove(stats);
                CurrentStats.Remove(stats);

                for (int i = 0; i < Effects.Count; i++) {
                    Effects[i].Effect.Remove(stats, EHitboxItem.None);
                }
            } else {
                _activeStatsSet[stats] = counter;
            }
        }
    }

    void OnDisable() {
        CleanUp();
    }

    public void OnNetDestroy() {
        CleanUp();
    }

    public void OnDestroy() {
        CleanUp();
    }

    /// <summary>
    /// Runs on disable, net destroy and destroy; after the first call the collections are empty, so
    /// repeat calls do nothing. Clients return before clearing anything.
    /// </summary>
    private void CleanUp() {
        if (uLink.Network.isServer == false) {
            return;
        }

        for (int i = 0; i < CurrentStats.Count; i++) {
            EntityStats stats = CurrentStats[i];

            if (stats != null) {
                for (int j = 0; j < Effects.Count; j++) {
                    Effects[j].Effect.Remove(stats, EHitboxItem.None);
                }
            }
        }


        _activeStatsSet.Clear();
        CurrentStats.Clear();
    }
}
