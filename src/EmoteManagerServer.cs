/*
 * Authoritative emote logic. A start request is checked: the index is clamped, and the player must
 * be alive, grounded, out of a vehicle and not already emoting. The server then runs its own
 * begin, forces the equip override and broadcasts the start, buffered, to other peers. An end
 * request, an EndSelf timer or taking damage passes the cancel checks, computes an absolute exit
 * time, removes the buffered start, tells the others and runs Reset. Reset restores crouch,
 * equipment and movement. OnDisable finishes any emote at once.
 */
using System.Collections;
using uLink;
using UnityEngine;

public class EmoteManagerServer : EmoteManagerCommon
{
    private EquippedHandlerServer _equippedHandlerServer;

    private Coroutine _endSelfCoroutine;
    private EntityStats _stats;
    private EntityReferenceCache _refCache;

    protected override void Awake()
    {
        base.Awake();
        
        _refCache = GetComponent<EntityReferenceCache>();
        _equippedHandlerServer = GetComponent<EquippedHandlerServer>();
        _stats = GetComponent<EntityStats>();
        
        // Damage published on this entity ends a running emote instantly.
        _stats.OnEventPublished += StatsOnOnEventPublished;
    }
    
    private void StatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        if (eventData is IEventTypeEventData eventTypeEventData && eventTypeEventData.EventType == EEntityEventType.Damaged)
        {
            if (CurrentlyEmoting)
            {
                EndEmoteServer(true);
            }
        }
    }

    [uLink.RPC]
    public virtual void RPCStartEmote(int index)
    {
        BeginEmoteServer(index);
    }

    public void BeginEmoteServer(int index)
    {
        if (index < 0 || index > Emotes.Data.Count - 1)
        {
            // For example, with 5 emotes an index of -1 becomes 0 and an index of 9 becomes 4.
            var clamped = Mathf.Clamp(index, 0, Emotes.Data.Count - 1);
            
            Debug.LogWarning($"BeginEmoteServer was passed out of range index {index}\nclamping to {clamped}");
            
            index = clamped;
        }
        
        EmoteConfiguration emote = Emotes.Data[index];
        
        // Replaying the same emote while it exits is allowed; a different one is not. Rejected
        // requests notify the owner with "Cant Emote".
        if (CurrentlyEmoting || 
            (emote != CurrentEmote && CurrentlyExiting) ||
            StatManager.Dead ||
            CharacterMotor.InsideVehicle != null || 
            !CharacterMotor.IsGrounded)
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Cant Emote", networkView.owner);
            
            return;
        }


        CurrentEmote = emote;
        
        if (_endSelfCoroutine != null)
        {
            StopCoroutine(_endSelfCoroutine);
        }
        
        if (CurrentEmoteCoroutine != null)
        {
            StopCoroutine(CurrentEmoteCoroutine);
        }
        
        StartCoroutine(BeginEmoteServerAsync());
        
        // OthersBuffered means peers that join later also receive the start until SendEndEmote
        // removes it.
        this.RPC("RPCStartEmote", uLink.RPCMode.OthersBuffered, Emotes.Data.IndexOf(emote));
    }

    public IEnumerator BeginEmoteServerAsync()
    {
        // Timer restarts at zero so the cancel checks measure from this start.
        Timer = 0;
        CurrentlyEmoting = true;
        
        _equippedHandlerServer.SetEquipOverride(true);
        
        if (CurrentEmote.EndSelf)
        {
            if (_endSelfCoroutine != null)
            {
                StopCoroutine(_endSelfCoroutine);
            }
            
            // The self-end timer runs alongside the begin and calls EndEmoteServer after Duration.
            _endSelfCoroutine = StartCoroutine(EndSelf());
        }
        
        if (CurrentEmote.ForcesThirdPerson)
        {
            PerspectiveCache = CharacterMotor.State.Perspective;
            CharacterMotor.ChangePerspective(EPerspective.ThirdPerson);
            CharacterMotor.LockPerspective(true);
        }

        if (CurrentEmote.DisablesMovement)
        {
            CharacterMotor.DisableControls();
        }

        double entryTimer = NetworkTime.serverTime + CurrentEmote.EntryTime;

        while (NetworkTime.serverTime < entryTimer)
        {
            yield return null;
        }

        if (CurrentEmote.Crouch)
        {
            CrouchingCache = CharacterMotor.State.IsCrouching;
            CharacterMotor.State.IsCrouching = true;
        }
        
        yield return StartCoroutine(UpdateEmote());
    }

    protected override void TickEmote()
    {
        // The override is reasserted every tick while the emote runs.
        _equippedHandlerServer.SetEquipOverride(true);
    }
    
    private IEnumerator EndSelf()
    {
        double endSelfTime = NetworkTime.serverTime + CurrentEmote.Duration;

        while (NetworkTime.serverTime < endSelfTime)
        {
            yield return null;
        }

        EndEmoteServer();
    }

    [uLink.RPC]
    public virtual void RPCEndEmote()
    {
        EndEmoteServer();
    }

    public void EndEmoteServer(bool instant = false)
    {
        if (!CurrentlyEmoting)
        {
            return;
        }

        // A non-cancellable emote cannot end before EntryTime, and no emote ends within
        // MinimumCancelWait. For example, with EntryTime 1 and CancellableEarly false, Timer 0.5
        // is ignored and Timer 1.1 proceeds. These checks also apply to damage and EndSelf ends.
        if (!CurrentEmote.CancellableEarly && Timer < CurrentEmote.EntryTime)
        {
            return;
        }
        
        if (Timer < EmoteConfiguration.MinimumCancelWait)
        {
            return;
        }
        
        // SendEndEmote clears CurrentlyEmoting, which lets UpdateEmote's loop finish on its next
        // frame.
        double exitTimer = SendEndEmote();

        if (CurrentEmoteCoroutine != null)
        {
            StopCoroutine(CurrentEmoteCoroutine);
        }
        

        // With instant set, Reset skips waiting for the exit time.
        CurrentEmoteCoroutine = StartCoroutine(Reset(instant, exitTimer));
    }

    /// <summary>
    /// Marks the emote as exiting and tells the others; returns the time its exit ends.
    /// </summary>
    private double SendEndEmote()
    {
        CurrentlyEmoting = false;
        CurrentlyExiting = true;
        
        // Server time 100.0 plus an ExitTime of 0.5 gives 100.5. That same deadline is sent to
        // every peer.
        double exitTimer = NetworkTime.serverTime + CurrentEmote.ExitTime;
        
        // Removing the buffered start stops late joiners from starting an emote that has already
        // ended.
        RemoveRPCsByName("RPCStartEmote");
        
        this.RPC("RPCEndEmote", uLink.RPCMode.Others, exitTimer);
        return exitTimer;
    }
    
    private IEnumerator Reset(bool instant, double exitTime)
    {
        if (CurrentEmote.Crouch && !CrouchingCache && CharacterMotor.CanStandUp())
        {
            CharacterMotor.State.IsCrouching = CrouchingCache;
        }
        
        if (!instant)
        {
            while (NetworkTime.serverTime < exitTime)
            {
                yield return null;
            }
        }

        // The equip override stays on while the player is inside a vehicle.
        if (_refCache.Motor.InsideVehicle == null)
        {
            _equippedHandlerServer.SetEquipOverride(false);
        }

        CurrentlyExiting = false;
        
        // EndMovement brings back the saved perspective and turns controls back on.
        EndMovement();
    }

    private void OnDisable()
    {
        // Coroutines cannot start on an inactive object, so the end runs here directly.
        if (CurrentlyEmoting)
        {
            SendEndEmote();
        }

        // After SendEndEmote CurrentlyExiting is true, so this branch also covers an emote that
        // was still running.
        if (CurrentlyExiting)
        {
            if (CurrentEmoteCoroutine != null)
            {
                StopCoroutine(CurrentEmoteCoroutine);
            }

            // With instant true, Reset never reaches a yield, so the first MoveNext runs the whole
            // body and returns false.
            IEnumerator reset = Reset(true, NetworkTime.serverTime);

            while (reset.MoveNext())
            {
            }
        }
    }
}
