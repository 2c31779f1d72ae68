using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute]
public class TownEventDirector : SingletonSlowUpdater<TownEventDirector> {
	public float TimeBetweenEvents = 60; // Time in seconds
	protected float _nextEventActivation = 0;
	protected List<BaseTownEvent> _eventList = new List<BaseTownEvent>();
	public BaseTownEvent CurrentEvent;

	/// <summary>
	/// Builds the event list once the game is hosting. On a client the component disables itself.
	/// </summary>
	private void TryInit() {
		if ( !uLink.Network.isServer ) {
			enabled = false;
			return;
		}
		// Init keeps retrying until an event is created.
		if ( _eventList.Count > 0 )
			return;

		if ( Singleton<GameManager>.Instance.GameState != EGameState.Hosting )
			return;

		var dataContainers = FindObjectsOfType<BaseTownEventDataContainer>();
		foreach ( var dataContainer in dataContainers ) {
			// Dont process events that arent active
			if ( !dataContainer.gameObject.activeInHierarchy )
				continue;

			// Dont process events that have have a missing prefab refrence
			if ( dataContainer.NetworkObjectPrefab == null )
				continue;

			var tevent = dataContainer.CreateNetworkVersion();
			_eventList.Add( tevent );
		}
	}

	public void OnEnable() {
		// The first event waits four intervals, for example 240 seconds by default.
		_nextEventActivation = Time.time + ( TimeBetweenEvents * 4 ); // Sometimes we miss the game start via apply callback, so give this a good cooldown period
	}

	public override float SlowUpdate( float tickSizes ) {
		// Only one event runs at a time; the next starts TimeBetweenEvents after it completes.
		if ( CurrentEvent != null || _nextEventActivation > Time.time )
			return 0;

		TryInit();

		StartNewEvent();

		return 10;
	}

	private void StartNewEvent() {
		if ( _eventList.Count == 0 )
			return;

		CurrentEvent = _eventList.Random();
		CurrentEvent.OnCompleted += OnCompleted;
		CurrentEvent.Activate();
	}

	private void OnCompleted( PlayerIdentity playerIdentity ) {
		// hack to prevent repeat events
		if ( CurrentEvent == null )
			return;

		CurrentEvent.OnCompleted -= OnCompleted;
		CurrentEvent = null;
		_nextEventActivation = Time.time + TimeBetweenEvents;
	}

	public void CycleEvent() {
		TryInit();

		// Ends the current event through the normal completion path before picking a new one,
		// which may be the same event.
		if ( CurrentEvent != null )
			OnCompleted( null );

		StartNewEvent();
	}
}
