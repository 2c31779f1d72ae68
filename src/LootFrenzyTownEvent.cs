/*
 * Server side of a loot frenzy town event. SetDataContainer gathers spawn markers near the event,
 * and OnEventStarted sets the end time and spawns the first container. After that, EventThink
 * spawns a new loot container at a random free marker each SpawnFrequency and shuts down a minute
 * after Duration ends. Spawn timings go to clients through a buffered UpdateState call, and
 * Shutdown network-destroys every container still alive.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;

[SDKScript]
public class LootFrenzyTownEvent : BaseTownEvent
{
	#region Protected private members

	protected LootFrenzyTownEventDataContainer TypedContainer;

	/// <summary>
	/// Time.time at which Duration runs out.
	/// </summary>
	float _shutdownTime;
	/// <summary>
	/// At -1, the first active think spawns at once.
	/// </summary>
	protected float _nextLootSpawn = -1;
	protected float _prevLootSpawn = -1;
	protected readonly List<GameObject> Markers = new List<GameObject>();
	/// <summary>
	/// Parallel to Markers: the marker component of each gathered object.
	/// </summary>
	protected readonly List<SceneLocationMarker> LocationMarkers = new List<SceneLocationMarker>();
	protected readonly List<GameObject> SpawnedLoot = new List<GameObject>();

	#endregion

	#region Public members

	public LootFrenzyTownEvent()
	{

	}

	#endregion

	public override void SetDataContainer(BaseTownEventDataContainer container)
	{
		base.SetDataContainer(container);

		TypedContainer = container as LootFrenzyTownEventDataContainer;
		if (TypedContainer == null)
		{
			Debug.Log("Incorrect container for town event " + container.GetType().FullName + " ControlTownEvent");
			return;
		}
		
		TypedContainer.EventParticipantColliderPlayerTracker.OnPlayerEnterEvent += OnPlayerEnterEvent;
		TypedContainer.EventParticipantColliderPlayerTracker.OnPlayerExitEvent += OnPlayerExitEvent;

		Markers.Clear();
		// Collects the marker objects of the given key within SpawnRadius of the event.
		SceneLocationMarker.GetFilteredListInSphere(TypedContainer.SpawnLocationMarkerObject, transform.position, TypedContainer.SpawnRadius, Markers);
		LocationMarkers.Clear();
		for (int i = 0; i < Markers.Count; i++)
		{
			var marker = Markers[i];
			LocationMarkers.Add(marker.GetComponent<SceneLocationMarker>());
		}
	}

	protected override float EventThink(float tickSizes)
	{
		if (!_active)
		{
			return 0;
		}

		if (_nextLootSpawn < Time.time)
		{
			TriggerSpawn();
		}

		// Duration 300 started at time 100 gives _shutdownTime 400, so shutdown happens once time
		// passes 460.
		if (Time.time > _shutdownTime + 60)
		{
			Shutdown(null);
		}

		return 10;
	}

	void TriggerSpawn()
	{
		var refRaw = this;

		_prevLootSpawn = _nextLootSpawn;
		// Scheduled before the marker search, so even a skipped spawn waits a full interval:
		// frequency 15 at time 200 gives 215.
		_nextLootSpawn = TypedContainer.SpawnFrequency + Time.time;
		InvalidateState();
		// Get a marker	
		SceneLocationMarker foundSlot = null;
		int j;
		// Up to 100 random draws without breaking on success, so foundSlot is the last free marker
		// drawn. It stays null if there are no markers or every draw hit an occupied one.
		for (int i = 0; i < 100; i++)
		{
			if (LocationMarkers.Count == 0)
			{
				break;
			}
			j = UnityEngine.Random.Range(0, LocationMarkers.Count);
			if (LocationMarkers[j].IsOccupied())
			{
				continue;
			}
			foundSlot = LocationMarkers[j];
		}
		if (foundSlot == null)
		{
			Debug.Log("Spawners full, skipping");
			return;
		}

		var spawned = HNetworkManager.Instance.NetInstantiate(TypedContainer.LootContainerPrefab.GetComponent<NetworkInstantiateConfig>(), foundSlot.transform.position, foundSlot.transform.rotation);
		SpawnedLoot.Add(spawned);
		var inventory = spawned.GetComponent<Inventory>();
		// Capacity is opened before the rolled items go in and trimmed afterwards.
		inventory.SetMaxCapacity();
		var rolled = LootCalculator.Instance.RollConfig(TypedContainer.RewardLoot);

		Interface.CallHook("OnLootFrenzySpawn", refRaw.gameObject, this, rolled);
		for (int i = 0; i < rolled.Count; i++)
		{
			var item = rolled[i];
			inventory.GiveItemServer(item);
		}
		inventory.TrimCapacity();
		// Marks the slot so later draws skip it while it reports occupied.
		foundSlot.OccupiedBy = spawned;
	}

	protected override void InvalidateState()
	{
		RemoveRPCsByName("UpdateState");

		// Check event started
		if (!HasGoneLive())
		{
			// Time.time minus running time is when the event began. With time 100, running 20 and
			// StartDelay 60, the bar runs from 80 to 140.
			float nextTime = (Time.time - _runningTime).ToNetworkTime();
			RPC("UpdateState", uLink.RPCMode.OthersBuffered, (int)TownEventState.LootFrenzyBeforeStart, nextTime, (Time.time + (DataContainer.StartDelay - _runningTime)).ToNetworkTime(), _shutdownTime.ToNetworkTime());
			return;
		}

		RPC("UpdateState", uLink.RPCMode.OthersBuffered, (int) TownEventState.LootFrenzyRunning, _prevLootSpawn.ToNetworkTime(), _nextLootSpawn.ToNetworkTime(), _shutdownTime.ToNetworkTime());
	}

	protected override void OnEventStarted()
	{
		SpawnedLoot.Clear();
		_shutdownTime = Time.time + TypedContainer.Duration;
		// TriggerSpawn already broadcasts, and the second call sends the state again with the new
		// shutdown time.
		TriggerSpawn();
		InvalidateState();
	}

	protected override void Shutdown(PlayerIdentity winner)
	{
		base.Shutdown(winner);
		for (int i = 0; i < SpawnedLoot.Count; i++)
		{
			var lootbase = SpawnedLoot[i];
			// Containers destroyed elsewhere compare equal to null and are skipped.
			if (lootbase == null)
			{
				continue;
			}
			HNetworkManager.Instance.NetDestroy(lootbase.HNetworkView());
		}
		SpawnedLoot.Clear();
	}

	public override void Activate()
	{
		base.Activate();
		TypedContainer.EventParticipantColliderPlayerTracker.RetriggerEntry();
		InvalidateState();
	}
}
