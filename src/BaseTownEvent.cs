/*
 * Server side of a timed area event. Activate registers a map marker and starts the clock. Each
 * SlowUpdate tick then advances the running time, fires OnEventStarted once StartDelay is crossed,
 * and shuts the event down after it has been empty too long. Players join and leave through
 * OnPlayerEnterEvent and OnPlayerExitEvent, which tell each client through the SetPlayerActive
 * RPC. SetDataContainer has to run before Activate or SlowUpdate, because both read DataContainer.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using UnityEngine;

[SDKScript()]
public class BaseTownEvent : SlowUpdater {
    [LocalizationKey]
    public string NameKey;
    public Action<PlayerIdentity> OnCompleted;

    protected float _runningTime;
    protected bool _active;
    protected float _timeSinceParticipants;

    public BaseTownEventDataContainer DataContainer;
    public List<EntityReferenceCache> PlayersInEvent = new List<EntityReferenceCache>();

    public override void OnNetInstantiate() {
        base.OnNetInstantiate();
        PlayersInEvent.Clear();
    }

    public virtual void SetDataContainer(BaseTownEventDataContainer container) {
        DataContainer = container;
        // The call is buffered, so clients that join later still get the container guid and can
        // resolve it in InitContainer.
        RPC("InitContainer", uLink.RPCMode.OthersBuffered, DataContainer.Guid);
    }

    public virtual void Activate() {
        string eventName = !string.IsNullOrEmpty(NameKey) ? NameKey : gameObject.name.Replace("(Clone)", string.Empty);

        Interface.CallHook("IOnTownEventBroadcast", this, eventName);
        
        DataContainer.MapMarker.Position = transform.position;
        // The marker scale is the diameter: a Radius of 20 gives a marker 40 units wide on each
        // axis.
        DataContainer.MapMarker.Scale = Vector3.one * DataContainer.Radius * 2f;
        DataContainer.MapMarker.Color = Color.yellow.WithAlpha(0.2f);
        MapManagerServer.Instance.RegisterMarker(DataContainer.MapMarker);

        _active = true;
        _runningTime = 0;
        _timeSinceParticipants = 0;
    }

    public override float SlowUpdate(float tickSizes) {
        if (!_active)
            return 0;

        _runningTime += tickSizes;

        if (_runningTime < DataContainer.StartDelay)
            return 0;

        // This is true only on the tick that crosses StartDelay. With StartDelay 60 and 1-second
        // ticks, the running time goes from 59 to 60, and 60 - 1 = 59 is below 60, so
        // OnEventStarted fires exactly once.
        if (_runningTime - tickSizes < DataContainer.StartDelay) {
            OnEventStarted();
        }

        // Empty time only builds up after ShutdownStartTime has passed beyond the start delay,
        // which is 460 seconds with the default values. Any participant resets it to zero.
        if (_runningTime >= DataContainer.ShutdownStartTime + DataContainer.StartDelay && !HasActiveParticipants()) {
            _timeSinceParticipants += tickSizes;
        }
        else {
            _timeSinceParticipants = 0;
        }

        if (_timeSinceParticipants > 0f && _timeSinceParticipants > DataContainer.ShowdownInactiveRequiredTime) {
            Shutdown(null);
        }

        // Remove any null players. Do in a cheap way that avoids alloc when no items removed.
        if (PlayersInEvent.RemoveAll(x => x == null || x.gameObject == null) > 0) {
            InvalidateState();
        }

        return 1f + EventThink(tickSizes);
    }

    protected virtual float EventThink(float tickSize) {
        return 0f;
    }

    protected virtual void OnEventStarted() {
    }

    protected virtual void Shutdown(PlayerIdentity winner) {
        MapManagerServer.Instance.DeregisterMarker(DataContainer.MapMarker);

        if (OnCompleted != null)
            OnCompleted.Invoke(winner);

        // OnPlayerExitEvent removes the player it is given, so this loop drains the list. It has
        // to run while _active is still true: exits return early once the event is inactive, so
        // the list would never shrink.
        while (PlayersInEvent.Count > 0) {
            OnPlayerExitEvent(PlayersInEvent[0]);
        }

        _active = false;
        RemoveRPCsByName("SetStartTime");
    }

    public virtual bool HasActiveParticipants() {
        return PlayersInEvent.Count != 0;
    }

    public void ForceShutdown() {
        Shutdown(null);
    }

    protected virtual void OnPlayerEnterEvent(EntityReferenceCache player) {
        if (!_active)
            return;

        PlayersInEvent.Add(player);
        RPC("SetPlayerActive", player.networkView.owner, true);
        InvalidateState();
    }

    protected virtual void OnPlayerExitEvent(EntityReferenceCache player) {
        if (!_active)
            return;

        PlayersInEvent.Remove(player);

        // The player is dropped from the list even if destroyed. The RPC goes only to the
        // connected owner of a live object.
        if (player != null && player.gameObject != null) {
            if (player.networkView.owner.isConnected) {
                RPC("SetPlayerActive", player.networkView.owner, false);
            }
        }

        InvalidateState();
    }

    protected virtual void InvalidateState() {
    }

    protected bool HasGoneLive() {
        return _runningTime > DataContainer.StartDelay;
    }
}
