/*
 * Runs the server side of a hold-the-point town event. Enter and exit events from the control
 * point collider call InvalidateState, which picks the holder, starts or keeps a capture deadline
 * and sends the state to clients as a buffered UpdateState call. EventThink checks that deadline
 * against the running time. Once the deadline has passed, it announces the holder, gives them
 * rolled loot and shuts the event down. SetDataContainer has to run before Activate, because both
 * read the typed container.
 */
using Oxide.Core;
using UnityEngine;

[SDKScript]
public class ControlTownEvent : BaseTownEvent
{
	#region Protected private members

	/// <summary>
	/// Running time at which the current holder wins, or -1 while nobody holds the point.
	/// </summary>
	protected float _captureCompletionTime;
	/// <summary>
	/// The single player holding the point, or null when the point is empty, contested or the event
	/// is not yet live.
	/// </summary>
	protected EntityReferenceCache _controllingPlayer;
	protected ControlTownEventDataContainer TypedContainer;

	#endregion

	#region Public members

	public ControlTownEvent()
	{

	}

	#endregion

	public override void SetDataContainer(BaseTownEventDataContainer container)
	{
		base.SetDataContainer(container);

		// On a wrong container type this stays null, and no tracker handlers are attached.
		TypedContainer = container as ControlTownEventDataContainer;
		if (TypedContainer == null)
		{
			Debug.Log("Incorrect container for town event " + container.GetType().FullName + " ControlTownEvent");
			return;
		}

		// Entry and exit on the point only re-evaluate the whole state, so these handlers ignore
		// which player moved.
		TypedContainer.ControlPointCollider.OnPlayerEnterEvent += OnPlayerCapturingPoint;
		TypedContainer.ControlPointCollider.OnPlayerExitEvent += OnPlayerStopCapturingPoint;

		// The participant tracker feeds the base class's player enter and exit handlers.
		TypedContainer.EventParticipantColliderPlayerTracker.OnPlayerEnterEvent += OnPlayerEnterEvent;
		TypedContainer.EventParticipantColliderPlayerTracker.OnPlayerExitEvent += OnPlayerExitEvent;
	}

	void OnPlayerCapturingPoint(EntityReferenceCache entityReferenceCache)
	{
		InvalidateState();
	}

	void OnPlayerStopCapturingPoint(EntityReferenceCache entityReferenceCache)
	{
		InvalidateState();
	}

	protected override float EventThink(float tickSizes)
	{
		var refraw = this;
		if (_controllingPlayer == null)
		{
			_controllingPlayer = null;
			_captureCompletionTime = -1;
		}

		// A capture completes once the running time passes the deadline. With CaptureTime 60 set
		// at running time 40, this fires on the first think after 100.
		if (_controllingPlayer != null && _captureCompletionTime < _runningTime)
		{
			// Got them
			var ident = _controllingPlayer.PlayerStatManager.AttachedIdentity;
			ChatManagerServer.Instance.SendChatMessage(new LocalizedChatMessage(Color.yellow, "UI/Chat/TownEventWinFormat", new string[] { ident.Name }));

			// Loot is rolled once, and the list reaches the hook before any item is handed out.
			var rolled = LootCalculator.Instance.RollConfig(TypedContainer.RewardLoot);

			Interface.CallHook("OnControlTownDrop", refraw.gameObject, this, rolled);

			for (int i = 0; i < rolled.Count; i++)
			{
				var item = rolled[i];
				GlobalItemManager.Instance.GiveItemWithSpill(item, _controllingPlayer.Storage);
			}

			Shutdown(ident);
		}

		return 10;
	}

	protected override void InvalidateState()
	{
		// Earlier UpdateState calls are removed before a new buffered one is sent.
		RemoveRPCsByName("UpdateState");

		if (_controllingPlayer == null)
		{
			_controllingPlayer = null;
			_captureCompletionTime = -1;
		}

		// Check event started
		if (!HasGoneLive())
		{
			_controllingPlayer = null;
			RPC("UpdateState", uLink.RPCMode.OthersBuffered, (int) TownEventState.Wait, string.Empty, (float) -1);
			return;
		}

		TypedContainer.ControlPointCollider.CleanNullPlayers();
		TypedContainer.EventParticipantColliderPlayerTracker.CleanNullPlayers();

		// Exactly one player on the point, with someone in the event area, makes that player the
		// holder. One player on the point with nobody in the event falls through to NoOne.
		if (TypedContainer.ControlPointCollider.CurrentStats.Count == 1 && PlayersInEvent.Count > 0)
		{
			var newController = TypedContainer.ControlPointCollider.CurrentStats[0];
			// The timer restarts only when the holder changes, so repeated invalidations for the
			// same player keep the deadline.
			if (_controllingPlayer != newController)
			{
				_captureCompletionTime = _runningTime + TypedContainer.CaptureTime;
				_controllingPlayer = newController;
			}

			// Completion is sent in server network time: a deadline of 100, running time 40 and
			// server time 500 give 560.
			RPC("UpdateState", uLink.RPCMode.OthersBuffered, (int) TownEventState.AtPoint, _controllingPlayer.PlayerStatManager.AttachedIdentity.Name, (float) (_captureCompletionTime - _runningTime + uLink.NetworkTime.serverTime));
			return;
		}
		if (TypedContainer.ControlPointCollider.CurrentStats.Count > 1)
		{
			// Clearing the holder means whoever is next alone on the point starts a fresh full
			// capture.
			_controllingPlayer = null;
			RPC("UpdateState", uLink.RPCMode.OthersBuffered, (int)TownEventState.Contested, string.Empty, -1f);
			return;
		}

		_controllingPlayer = null;
		RPC("UpdateState", uLink.RPCMode.OthersBuffered, (int) TownEventState.NoOne, string.Empty, -1f);
	}

	public override void Activate()
	{
		_controllingPlayer = null;
		_captureCompletionTime = 0;

		base.Activate();

		// Replays participant entry after base activation, then broadcasts the starting state.
		TypedContainer.EventParticipantColliderPlayerTracker.RetriggerEntry();
		InvalidateState();
	}
}
