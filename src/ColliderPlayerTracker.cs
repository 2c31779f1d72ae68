/*
 * Tracks, on the server only, which player entities are inside this object's trigger colliders,
 * and raises enter and exit callbacks. Trigger events find the entity through EntityStats, or
 * through an EntityStatsTriggerProxy, and skip server-owned entities. AddStats and RemoveStats
 * keep an overlap count per entity, so an entity touching several colliders enters once and exits
 * only when its last collider leaves. When the component is disabled, every tracked entity is
 * reported as exited and both lists are cleared.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

/// <summary>
/// Pairs an entity with the number of its colliders currently overlapping the trigger.
/// </summary>
public class ColliderTrackerPair {
    public EntityReferenceCache Cache;
    public int Count;
}

public class ColliderPlayerTracker : HurtMonoBehavior
{
	public Action<EntityReferenceCache> OnPlayerEnterEvent;
	public Action<EntityReferenceCache> OnPlayerExitEvent;

	public List<EntityReferenceCache> CurrentStats { get; private set; }

    private readonly List<ColliderTrackerPair> _activeStatsSet;

    public ColliderPlayerTracker() {
        _activeStatsSet = new List<ColliderTrackerPair>();
		CurrentStats = new List<EntityReferenceCache>();
    }

	public void Awake()
	{
        _activeStatsSet.Clear();
		CurrentStats.Clear();
	}

	public void OnTriggerEnter(Collider other)
	{
		if(!uLink.Network.isServer) return;

        EntityStats stats = other.gameObject.GetComponent<EntityStats>();

        if (stats == null)
        {
            EntityStatsTriggerProxy proxy = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
            if (proxy != null)
            {
                stats = proxy.Stats;
            }
            else
            {
                return;
            }
        }

        // Entities owned by the server rather than a player are not tracked.
        if (stats.networkView.owner == uLink.NetworkPlayer.server)
		{
			return;
		}

	    var entity = EntityReferenceCache.GetByTransform(stats.transform);
		if(entity != null) AddStats(entity);
	}

	public void OnTriggerExit(Collider other)
	{
        if(!uLink.Network.isServer) return;

        EntityStats stats = other.gameObject.GetComponent<EntityStats>();

        if (stats == null)
        {
            EntityStatsTriggerProxy proxy = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
            if (proxy != null)
            {
                stats = proxy.Stats;
            }
            else
            {
                return;
            }
        }

        if (stats.networkView.owner == uLink.NetworkPlayer.server)
		{
			return;
		}

        var entity = EntityReferenceCache.GetByTransform(stats.transform);
		if(entity != null) RemoveStats(entity);
	}

	public void AddStats(EntityReferenceCache stats) 
	{
	    ColliderTrackerPair pair;
	    // Example: a player whose two colliders both enter gets Count 1, then 2, and a single
	    // OnPlayerEnterEvent.
	    if (TryGetStat(stats, out pair))
	    {
	        pair.Count++;
	    }
	    else
	    {
	        _activeStatsSet.Add(new ColliderTrackerPair {Cache = stats, Count = 1});
	        CurrentStats.Add(stats);
	        if (OnPlayerEnterEvent != null)
	            OnPlayerEnterEvent(stats);
	    }
	}

    private bool TryGetStat(EntityReferenceCache cache, out ColliderTrackerPair value)
    {
        // A linear search by reference, so its cost grows with the number of tracked entities.
        for (int i = 0; i < _activeStatsSet.Count; i++)
        {
            var pair = _activeStatsSet[i];
            if (pair.Cache == cache)
            {
                value = pair;
                return true;
            }
        }

        value = null;
        return false;
    }


    public bool IsPlayerActive(EntityReferenceCache entity)
    {
        ColliderTrackerPair pair;
        return TryGetStat(entity, out pair);
    }

    public void RemoveStats(EntityReferenceCache stats) 
	{
	    ColliderTrackerPair pair;
        if (TryGetStat(stats, out pair))
        {
            pair.Count--;

            // Only the last overlapping collider to leave removes the entity and fires the exit
            // callback. Removing an entity that is not tracked does nothing.
            if (pair.Count == 0)
            {
                _activeStatsSet.Remove(pair);
                CurrentStats.Remove(stats);
                if (OnPlayerExitEvent != null)
                    OnPlayerExitEvent(stats);
            }
        }
    }

	public void CleanNullPlayers()
	{
	    // The count list is pruned only when CurrentStats actually held null entries.
	    if (CurrentStats.RemoveAll(x => x == null) > 0)
        {
            _activeStatsSet.RemoveAll(x => x.Cache == null);
        }
	}

	private void OnDisable() {
		CleanUp();
	}

	private void CleanUp()
	{
		// On clients the lists are left untouched.
		if(uLink.Network.isServer) {
			for(int i = 0; i < CurrentStats.Count; i++) {
				EntityReferenceCache stats = CurrentStats[i];
				
				if(OnPlayerExitEvent != null)
					OnPlayerExitEvent(stats);
			}
	
            _activeStatsSet.Clear();
			CurrentStats.Clear();
		}
	}

    public void RetriggerEntry()
    {
        // Fires the enter callback again for every tracked entity without changing any counts, and
        // skips destroyed entries.
        for (int i = 0; i < CurrentStats.Count; i++)
        {
            EntityReferenceCache stats = CurrentStats[i];
            if (stats == null)
                continue;

            if (OnPlayerEnterEvent != null)
                OnPlayerEnterEvent(stats);
        }
    }
}
