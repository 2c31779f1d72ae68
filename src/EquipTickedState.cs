/*
 * A timed equip state in a NodeCanvas state machine whose elapsed time is advanced by Think each
 * tick. OnValidate registers the state with its trigger and set-parent actions and caches the
 * event triggers. OnEnter resets the clock and scales the duration. Think fires the satisfied
 * triggers through TriggerEvent, then either stays in this state or finishes and transitions. It
 * returns the part of the tick's delta that falls past the end of the duration. A proxy never
 * transitions.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using NodeCanvas.StateMachines;
using UnityEngine;

[SDKScript(Full = true)]
public class EquipTickedState : ActionState
{
    public bool CanSprint;
    public bool UpdateActions;

    [BlackboardOnly]
    public BBParameter<float> AnimationOverride;

    public bool InheritNormalizedTime;
    [HideInInspector] public float TickTimeElapsed;
    [HideInInspector] public float DurationTemp;
    [HideInInspector] public int AnimationStateHash;
    [HideInInspector] public float AnimationSpeed;
    public BBParameter<float> Duration = new BBParameter<float> { value = 1 };

    public float DurationMultiplier = 1;
    public bool CanIronsight = true;
    /// <summary>
    /// Rebuilt by OnValidate in action order; a trigger's position here is the eventIndex that
    /// TriggerEvent and SerializeEvent use.
    /// </summary>
    [HideInInspector] public readonly List<EquipTaskEventTrigger> _equipTriggers = new List<EquipTaskEventTrigger>();

    public bool CheckTransitionsEarly;
    public string AnimationStateName;
    public float TransitionTime = 0.1f;

    public float AnimationStartNormalized;
    public float AnimationEndNormalized = 1;
        
    /// <summary>
    /// A single instance reused for every event, so each TriggerEvent call overwrites its fields
    /// before the handlers see them.
    /// </summary>
    private readonly EquipEventData _eventData = new EquipEventData();

    public override void OnValidate(Graph assignedGraph)
    {            
        base.OnValidate(assignedGraph);
            
        _equipTriggers.Clear();

        // Zero marks an empty or missing state name.
        AnimationStateHash =
            !string.IsNullOrEmpty(AnimationStateName)
                ? Animator.StringToHash(AnimationStateName)
                : 0;

        for (var index = 0; index < actionList.actions.Count; index++)
        {
            var action = actionList.actions[index];
            var task = action as EquipTaskEventTrigger;

            if (task is not null)
            {
                task.SetState(this);
                _equipTriggers.Add(task);
                continue;
            }

            var setParentTask = action as IEquipTaskSetParent;

            if (setParentTask is not null)
            {
                setParentTask.SetState(this);
            }
        }
    }

    protected override void OnEnter()
    {
        TickTimeElapsed = 0;
        // For example, Duration 1 and multiplier 2 give DurationTemp 2, and with start 0 and end 1
        // the AnimationSpeed becomes 0.5 normalized units per second.
        DurationTemp = Duration.value * DurationMultiplier;
        AnimationSpeed = (AnimationEndNormalized - AnimationStartNormalized) / DurationTemp;
        actionList.ExecuteAction(graphAgent, graphBlackboard, 0f);
        // Runs the actions once more so any actions present also get a zero-delta pass on entry.
        OnUpdate();
    }

    public void TriggerEvent(EquipSession session, int eventIndex, float timeOffset)
    {
        var trigger = _equipTriggers[eventIndex];

        // The offset from IsSatisfied is divided by 0.05 and subtracted from the session's entity
        // time.
        _eventData.EntityTimeFluid = session.EntityTime - timeOffset / 0.05f;
        _eventData.Session = session;

        if (trigger.EventHandlers.Count != 0)
        {
            for (var i = 0; i < trigger.EventHandlers.Count; i++)
            {
                var handler = trigger.EventHandlers[i];
                // Each handler is warmed before it handles the same shared data.
                handler.WarmEvent(_eventData);
                handler.HandleEvent(_eventData);
            }
        }

        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer &&
            trigger.Scope == ETaskEventExecutionScope.ServerOwnerProxySerialized)
        {
            // We're on server and this event must be mirrored on clients

            // ReSharper disable once AssignNullToNotNullAttribute
            session.Handler.SerializeEvent(_eventData, eventIndex);
        }
    }

    public override float Think(float delta, EquipSession session)
    {
        // This is the portion of delta past the duration, clamped to the range 0 to delta. For
        // example, elapsed 1.95 plus delta 0.1 against a DurationTemp of 2 gives 0.05.
        TickTimeElapsed += delta;

        var isProxy = session.ExecutionSource == EEventExecutionSource.StandardTickProxy;
        // Time spent in the subsequent state. 
        var surplus = Mathf.Clamp(TickTimeElapsed - DurationTemp, 0, delta);

        if (UpdateActions)
            actionList.ExecuteAction(graphAgent, graphBlackboard, delta);

        for (var i = 0; i < _equipTriggers.Count; i++)
        {
            var trigger = _equipTriggers[i];

            // We're on server-proxy but event is serverside only
            if (isProxy && trigger.Scope != ETaskEventExecutionScope.ServerOwnerProxyPredicted)
                continue;

            if (!trigger.IsSatisfied(out var offset))
                continue;

            TriggerEvent(session, i, offset);
        }

        // Do not transition if this is a proxy.
        if (isProxy)
            return 0;

        // An early transition may happen before the duration ends, and then surplus is 0 because
        // elapsed is still below DurationTemp.
        if (CheckTransitionsEarly && TickTimeElapsed < DurationTemp && CheckTransitions())
        {
            var nextState = (EquipTickedState)FSM.currentState;

            // The next state's clock is moved to the same fraction of its own duration, so 0.5
            // into this state becomes 0.5 into that one.
            if (nextState != null && nextState.InheritNormalizedTime)
                nextState.TickTimeElapsed = GetNormalizedTime() * nextState.DurationTemp;

            return surplus;
        }

        if (TickTimeElapsed < DurationTemp)
            return surplus;

        // Reached only once elapsed time meets the duration; if no transition fires afterwards, no
        // time carries over.
        Finish(true);

        if (!CheckTransitions())
            return 0;

        var currentState = (EquipTickedState)FSM.currentState;

        if (currentState != null && currentState.InheritNormalizedTime)
            currentState.TickTimeElapsed = GetNormalizedTime() * currentState.DurationTemp;

        return Mathf.Clamp(TickTimeElapsed - DurationTemp, 0, delta);
    }

    [UsedImplicitly]
    public float GetAnimationTime()
    {
        // When AnimationOverride is bound to a named blackboard variable, its value is used.
        // Otherwise time is mapped into the start to end range, so start 0.2, end 0.8 and
        // normalized 0.5 give 0.5.
        return !string.IsNullOrEmpty(AnimationOverride.name)
            ? AnimationOverride.value
            : Mathf.Lerp(AnimationStartNormalized, AnimationEndNormalized, GetNormalizedTime());
    }

    [UsedImplicitly]
    public float GetAnimationStartTime()
    {
        return AnimationStartNormalized;
    }

    protected override void OnUpdate()
    {
        if (actionList.actions.Count > 0)
            actionList.ExecuteAction(graphAgent, graphBlackboard, 0f);
    }

    public void SetNormalizedTime(float normalizedTime)
    {
        TickTimeElapsed = DurationTemp * normalizedTime;
    }

    public void OnCorrection()
    {
         for (var index = 0; index < actionList.actions.Count; index++)
        {
            var action = actionList.actions[index];
            action.OnCorrection();
        }
    }

    public float GetNormalizedTime()
    {
        // This guards the division when the duration is zero or negative.
        if (DurationTemp <= 0f)
            return 0f;

        // The result is not capped, so it goes past 1 once elapsed time passes the duration.
        return TickTimeElapsed / DurationTemp;
    }
}
