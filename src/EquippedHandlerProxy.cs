/*
 * Replays a remotely controlled entity's equipment state machine from server updates and turns the
 * result into smoothed animation. ReadProxyUpdate decodes pairs of (state index, sub-tick
 * fraction) bytes into _transitionQueue. ThinkToTick then steps the state machine one tick at a
 * time through ThinkToFluidTime, which splits each tick at queued transition times and applies
 * state changes or queues trigger events. WriteHistoryData stores each tick's animation state in
 * _outputBuffer. UpdateToTick runs separately with a render-side fluid time: it fires queued
 * events that are now in the past and blends the two buffered ticks around that time. _entityTime
 * is the shared clock, and 0 means no update has arrived yet.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class EquippedHandlerProxy : EquippedHandlerBase
{
    public int TicksPerUpdate;
    
    public StorageConfig StorageConfig;

    /// <summary>
    /// Per-tick animation snapshots keyed by entity tick, constructed with 200 entries.
    /// WriteHistoryData writes them and UpdateToTick reads them.
    /// </summary>
    private readonly HistoryBufferSeq<EquiptmentServerOwnedStateProxy> _outputBuffer = new HistoryBufferSeq<EquiptmentServerOwnedStateProxy>(200);
    /// <summary>
    /// Server-sent transitions waiting to be applied, in arrival order, each stamped with the
    /// fractional tick at which it happened.
    /// </summary>
    public readonly Queue<EquipProxyEventHistoryRecord> _transitionQueue = new Queue<EquipProxyEventHistoryRecord>();
    /// <summary>
    /// Trigger events that QueueEvent has already warmed but that have not fired yet. UpdateToTick
    /// fires each one once render time passes its timestamp.
    /// </summary>
    public readonly Queue<EventOutputRecord> _eventOutputQueue = new Queue<EventOutputRecord>();
    /// <summary>
    /// Scratch snapshot that WriteHistoryData fills before copying it into the buffer slot.
    /// </summary>
    protected EquiptmentServerOwnedStateProxy _state = new EquiptmentServerOwnedStateProxy();
    /// <summary>
    /// Reused for every warm and fire call, so handlers see whatever Session and EntityTimeFluid
    /// were set last.
    /// </summary>
    private readonly EquipEventData _eventData = new EquipEventData();
    /// <summary>
    /// Proxies simulate with no player input, so every ExecuteThink call gets this empty input.
    /// </summary>
    private readonly InputControls _blankInput = new InputControls();

    private int _entityTime;

    public override void OnNetInstantiate()
    {
        // Clears all queues, the history and the clock. With _entityTime at 0, the next
        // ReadProxyUpdate only syncs the clock.
        _transitionQueue.Clear();
        _eventOutputQueue.Clear();
        _outputBuffer.Clear();
        _entityTime = 0;
        base.OnNetInstantiate();
    }

    public void UpdateToTick(double EntityTimeFluid)
    {
        if (EquipSession == null)
        {
            // With no equipped session, the animator is driven back to state 0.
            RefCache.RenderManager.AnimationInputs.SetEquipState(0, 0, 0.1f);
            return;
        }

        // Fires, in queue order, each event whose time is earlier than the render time. The loop
        // stops at the first event that is not due, so events queued after it wait even if their
        // own time has passed.
        while (_eventOutputQueue.Count > 0)
        {
            var nextEvent = _eventOutputQueue.Peek();

            if (nextEvent.EntityTimeFluid >= EntityTimeFluid)
            {
                break;
            }
            _eventData.Session = EquipSession;

            //At this point we need to fire our events as we've moved past them
            var execute = _eventOutputQueue.Dequeue();
            var handlers = execute.EventHandlers;
            
            if (handlers.Count == 0)
            {
                continue;
            }
            for (var i = 0; i < handlers.Count; i++)
            {
                handlers[i].HandleEvent(_eventData);
            }
        }
        
        // Splits render time into the tick before it and the fraction past it. For example, 12.25
        // gives lastTick 12, remainder 0.25 and nextTick 13. Negative times clamp to tick 0.
        var lastTick = Mathf.Max(0, (int)EntityTimeFluid);
        var remainder = EntityTimeFluid - lastTick;
        var nextTick = lastTick + 1;
      
        var previous = _outputBuffer.GetTime(lastTick);
        
        var next = _outputBuffer.GetTime(nextTick);

        // There is nothing to blend when the earlier tick is not buffered or when both lookups
        // return the same entry.
        if (previous == null || previous == next)
        {
            return;
        }
        var animState = previous.AnimationState;
        var curAnmTime = previous.AnimationNormalizedTime;
        // Without a next tick, the previous snapshot is shown as it is.
        if (next != null)
        {
            animState = next.AnimationState;
            // When the state and loop match, normalized time is interpolated: 0.4 and 0.6 with
            // remainder 0.25 give 0.45. A different state or a changed AnimLoop means the clip
            // switched or restarted, where blending would run backwards or across clips. In that
            // case the speed is set, the blend is disjointed and the next tick's time is used
            // directly.
            if (previous.AnimLoop == next.AnimLoop && previous.AnimationState == next.AnimationState)
            {
                curAnmTime = Mathf.Lerp(previous.AnimationNormalizedTime, next.AnimationNormalizedTime, (float)remainder);
            }
            else
            {
                if (next.AnimationState != 0)
                {
                    // Speed is scaled by 10 before it is passed on. State 0 gets no speed call.
                    RefCache.RenderManager.AnimationInputs.SetAnimationSpeed(next.AnimationState, (float) next.AnimationSpeed*10);
                }
                RefCache.RenderManager.AnimationInputs.DisjointEquipState();
                curAnmTime = next.AnimationNormalizedTime;
                animState = next.AnimationState;
            }
        }
        
        RefCache.RenderManager.AnimationInputs.SetEquipState(animState, curAnmTime, 0.1f);
    }
    
    /// <summary>
    /// Advances _entityTime to messageTime in whole ticks and records history after each one.
    /// Without a session or state machine, the clock jumps straight to messageTime and queued
    /// transitions stay queued.
    /// </summary>
    private void ThinkToTick(int messageTime)
    {
        CheckPendingInits();

        if (EquipSession == null || EquipSession.StateMachine == null)
        {
            _entityTime = messageTime;
            return;
        }
        while(_entityTime < messageTime)
        {
            ThinkToFluidTime(_entityTime + 1);

            WriteHistoryData();
        }
    }

    /// <summary>
    /// Captures the current state's animation hash, speed and normalized time plus the machine's
    /// LoopIndex. It stores them under _entityTime, which ThinkToFluidTime has already moved to the
    /// tick just simulated.
    /// </summary>
    private void WriteHistoryData()
    {
        if (EquipSession != null && EquipSession.StateMachine != null)
        {
            var state = (EquipTickedState)EquipSession.StateMachine.currentState;
            _state.AnimationState = state.AnimationStateHash;
            _state.AnimationSpeed = state.AnimationSpeed;
            _state.AnimationNormalizedTime = state.GetAnimationTime();
            _state.AnimLoop = EquipSession.StateMachine.LoopIndex;
            var saveState = _outputBuffer.GetForSave(_entityTime);
            saveState.Data.SetValuesFrom(_state);
        }
    }

    /// <summary>
    /// Simulates from _entityTime up to targetTime, cutting the step at each queued transition at
    /// or before targetTime; each pass consumes at most one transition. Time is counted in ticks,
    /// and ExecuteThink receives ticks × 0.05, the same factor the server divides by when it stamps
    /// transitions. Example: going from 10 to 11 with a transition at 10.4, it thinks 0.02, applies
    /// the transition, then thinks 0.03.
    /// </summary>
    public void ThinkToFluidTime(int targetTime)
    {
        var cumulative = (float) _entityTime;
        while (cumulative < targetTime)
        {
            var timeToGo = (float) targetTime;
            var triggerTarget = -1;
            if (_transitionQueue.Count > 0)
            {
                //Got to fire next trigger over at outputBuffer, or when we reach targetTime
                var nextEvent = _transitionQueue.Peek();
                if (nextEvent.EntityTimeFluid <= timeToGo)
                {
                    timeToGo = nextEvent.EntityTimeFluid;
                    triggerTarget = nextEvent.StateIndex;
                    _transitionQueue.Dequeue();
                } 
            }
            
            ExecuteThink((timeToGo - cumulative) * 0.05f, _blankInput);

            cumulative = timeToGo;
            
            // 127 and 126 are reserved codes meaning fire trigger 0 or trigger 1 of the current
            // state. Any other index switches state and bumps LoopIndex, which lets UpdateToTick
            // detect a restart even when the state hash is unchanged.
            if (triggerTarget != -1)
            {
                var state = (EquipTickedState)EquipSession.StateMachine.currentState;
                if (triggerTarget == 127)
                {
                    //Trigger equip event we start executing event queue but we do it on a delay rather than immediately 
                    if (state._equipTriggers.Count == 0)
                    {
                        Debug.LogError("No event trigger on state "+state.name);
                        continue;
                    }
                    var eventTrigger = state._equipTriggers[0];

                    // The event is not run here. It is queued with the transition time so
                    // UpdateToTick fires it when rendering reaches that time.
                    QueueEvent(new EventOutputRecord{EntityTimeFluid = cumulative, EventHandlers = eventTrigger.EventHandlers});

                } else if (triggerTarget == 126)
                {
                    if (state._equipTriggers.Count < 2)
                    {
                        Debug.LogError("2 Events Expected but only "+state._equipTriggers.Count+" found on state "+state.name);
                        continue;
                    }
                    var eventTrigger = ((EquipTickedState) EquipSession.StateMachine.currentState)._equipTriggers[1];

                    QueueEvent(new EventOutputRecord{EntityTimeFluid = cumulative, EventHandlers = eventTrigger.EventHandlers});
                }
                else
                {
                    EquipSession.StateMachine.SetStateData((byte)triggerTarget, 0, true);
                    EquipSession.StateMachine.LoopIndex++;
                }
            }
        }
        _entityTime = targetTime;
    }

    public void QueueEvent(EventOutputRecord record)
    {
        // Every handler gets WarmEvent with the event's time and session before the record is
        // queued for firing.
        for (int i = 0; i < record.EventHandlers.Count; i++)
        {
            IEquipEventHandler handler = record.EventHandlers[i];
            _eventData.EntityTimeFluid = record.EntityTimeFluid;
            _eventData.Session = EquipSession;

            handler.WarmEvent(_eventData);
        }
        _eventOutputQueue.Enqueue(record);
    }

    /// <summary>
    /// The payload is a run of byte pairs: a state index and a sub-tick fraction in 128ths. The
    /// high bit of the index marks the last pair, so 131 means index 3 and end of list. The
    /// fraction places the transition between messageTime − 1 and messageTime: byte 64 at
    /// messageTime 50 gives 49.5. Mathf.Lerp clamps, so values above 128 land on messageTime.
    /// </summary>
    public void ReadProxyUpdate(int messageTime, BitStream stream, NetworkMessageInfo info)
    {
        //Disregard first update it'll have a massive gap between the prev value which is zero
        if (_entityTime == 0)
        {
            _entityTime = messageTime;
            return;
        }

        bool finished = false;
        int prevTime = messageTime - 1;
        int thenTime = messageTime;

        while (!finished)
        {
            byte idx = stream.ReadByte();
            float lerp = (stream.ReadByte()/128.0f); //0 is prev, 1 is cur

            //The MSBit indicates if we're done reading the Queue 
            if (idx > 127)
            {
                finished = true;
                idx -= 128;
            }


            float actualTimeInsert = Mathf.Lerp(prevTime, thenTime, lerp);
            _transitionQueue.Enqueue(new EquipProxyEventHistoryRecord
            {
                EntityTimeFluid = actualTimeInsert,
                StateIndex = idx
            });
        }

        ThinkToTick(messageTime);
        // Anything still queued here was not consumed by ThinkToTick, for instance because there
        // was no state machine. It is logged and kept for later.
        if (_transitionQueue.Count > 0)
        {
            Debug.Log("Equip trigger remainder "+_transitionQueue.Count+" firsttime "+_transitionQueue.Peek().EntityTimeFluid+" messagetime "+messageTime);
        }
    }

    public void ReadBlankUpdate(int messageTime, NetworkMessageInfo info)
    {
        // Ticks without transitions advance the simulation without reading the stream.
        ThinkToTick(messageTime);
    }

    [RPC]
    public void E(BitStream stream)
    {
        //Equip Item!
        int instanceID = stream.ReadInt32();
        // Equip RPC payload is the item id followed by the bound blackboard. The blackboard is
        // read only once the session has left PendingInit and has a state machine.
        ItemObject equippedItem = Singleton<GlobalItemManager>.Instance.GetItem(instanceID, true);
        if (equippedItem != null)
        {
            EquipItem(equippedItem);
        }

        if (EquipSession != null && EquipSession.State != EEquipSessionState.PendingInit 
            && EquipSession.StateMachine != null)
        {
            BlackboardCache bbCache = GetBlackboardCache(instanceID, false);
            EquipSession.StateMachine.ReadBoundBlackboardFromStream(stream, bbCache);
        }
    }

    [RPC]
    public void EU(BitStream stream)
    {
        int instanceId = stream.ReadInt32();
        var instance = Singleton<GlobalItemManager>.Instance.GetItem(instanceId, true);

        // The blackboard refresh applies only when the id resolves to the very item this session
        // holds, so updates for an item no longer held are dropped.
        if (instance == null || EquipSession == null || !ReferenceEquals(EquipSession.RootItem, instance) || EquipSession.StateMachine == null)
        {
            return;
        }
        BlackboardCache bbCache = GetBlackboardCache(instanceId, false);
        EquipSession.StateMachine.ReadBoundBlackboardFromStream(stream, bbCache);
    }

    [RPC]
    public void U()
    {
        TryUnEquipItem();
    }
    
    [RPC]
    public void InitEquipTransition(byte targetState, float normalizedTime)
    {
        // Sent to a newly joined client with the server's current state. While the session still
        // has a pending init, the values are stored so that the init applies them instead.
        if (EquipSession == null)
        {
            return;
        }
        if (_hasPendingInit)
        {
            _pendingInitialState = targetState;
            _pendingInitialTime = normalizedTime;
            return;
        }

        EquipSession.StateMachine.SetStateData(targetState, 0, false);

        EquipSession.StateMachine.OnCorrection();
    }
    
    /// <summary>
    /// These proxy gear RPCs take no message info, so unlike the simulated handler's versions they
    /// do not check that the sender is the server.
    /// </summary>
    [uLink.RPC]
    public virtual void RPCUnEquipGear(int slotNumber)
    {
        UnEquipGear(slotNumber);
    }

    [uLink.RPC]
    public virtual void RPCEquipGear(int itemId, int slotNumber)
    {
        EquipGear(slotNumber, Singleton<GlobalItemManager>.Instance.GetItem(itemId, true));
    }

    protected override EEventExecutionSource GetExecutionSource()
    {
        return EEventExecutionSource.StandardTickProxy;
    }

    public override StorageConfig GetStorageConfig()
    {
        return StorageConfig;
    }

    /// <summary>
    /// Equip override is ignored on proxies.
    /// </summary>
    public override void SetEquipOverride(bool isOverriden, bool weaponOnly = true)
    {
    }
}
