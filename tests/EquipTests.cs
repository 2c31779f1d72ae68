using System.Collections.Generic;
using NodeCanvas.Framework;
using NodeCanvas.Framework.Internal;
using NodeCanvas.StateMachines;
using UnityEngine;
using Xunit;

/// <summary>
/// The server's equip state machine: EquippedHandlerBase.ExecuteThink feeds each tick's delta to
/// EquipFSM.Think, whose ticked states spend their duration and hand leftover time on.
/// </summary>
public class EquipTests
{
    class RecordingHandler : EquippedHandlerBase
    {
        public readonly List<(byte state, float backDelta)> Transitions = new List<(byte, float)>();
        public override StorageConfig GetStorageConfig() => null;
        public override void OnTransition(byte newState, float backDelta) => Transitions.Add((newState, backDelta));
    }

    static EquipTickedState State(string name, float duration) =>
        new EquipTickedState { name = name, Duration = new BBParameter<float> { value = duration } };

    static void Connect(Node from, Node to)
    {
        var c = new FSMConnection { targetNode = to };
        typeof(Connection).GetField("_sourceNode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, from);
        from.outConnections.Add(c);
    }

    static (EquipFSM fsm, EquipSession session, RecordingHandler handler) Machine(params EquipTickedState[] states)
    {
        EngineLoop.Reset();
        var fsm = ScriptableObject.CreateInstance<EquipFSM>();
        fsm.localBlackboard = new BlackboardSource();
        foreach (var s in states) { s.graph = fsm; fsm.allNodes.Add(s); }
        for (var i = 0; i < states.Length; i++) { Connect(states[i], states[(i + 1) % states.Length]); }
        fsm.primeNode = states[0];
        var handler = new GameObject("equip").AddComponent<RecordingHandler>();
        var session = new EquipSession { ExecutionSource = EEventExecutionSource.StandardTickServer, Handler = handler, StateMachine = fsm };
        fsm.StartGraph(handler, fsm.localBlackboard);
        return (fsm, session, handler);
    }

    [Fact]
    public void LeftoverTickTimeCarriesIntoTheNextStateAndTransitionsAreReportedWithTheirIndex()
    {
        var (fsm, session, handler) = Machine(State("draw", 1f), State("idle", 2f));

        fsm.Think(0.6f, session);
        fsm.Think(0.6f, session);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(2, state);
        Assert.Equal(0.1f, normalized, 3);
        Assert.Single(handler.Transitions);
        Assert.Equal(2, handler.Transitions[0].state);
        Assert.Equal(0.2f, handler.Transitions[0].backDelta, 3);
        Assert.Equal(1, fsm.LoopIndex);
        Assert.Equal("idle", fsm.GetStateByIndex(2));
    }

    [Fact]
    public void InheritingStateTakesOverThePreviousStatesProgressWhenSetFromServerData()
    {
        var next = State("reload", 4f);
        next.InheritNormalizedTime = true;
        var (fsm, session, _) = Machine(State("aim", 2f), next);

        fsm.Think(0.5f, session);
        fsm.SetStateData(2, 0.9f, carryNormalizedTime: true);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(2, state);
        Assert.Equal(0.25f, normalized, 3);
    }

    class RecordingEvent : IEquipEventHandler
    {
        public readonly List<float> Times = new List<float>();
        public void WarmEvent(EquipEventData data) { }
        public void HandleEvent(EquipEventData data) => Times.Add(data.EntityTimeFluid);
    }

    [Fact]
    public void OneTickCrossingShortStatesReportsEachTransitionAndBumpsTheLoopIndexOnce()
    {
        var (fsm, session, handler) = Machine(State("a", 0.2f), State("b", 0.2f), State("c", 1f));

        fsm.Think(0.5f, session);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(3, state);
        Assert.Equal(0.1f, normalized, 3);
        Assert.Equal(new byte[] { 2, 3 }, handler.Transitions.ConvertAll(t => t.state));
        Assert.Equal(0.1f, handler.Transitions[1].backDelta, 3);
        Assert.Equal(1, fsm.LoopIndex);
    }

    [Fact]
    public void TimedTriggerFiresOnceWithTheTickTimeOfItsPoint()
    {
        var fire = State("fire", 1f);
        var events = new RecordingEvent();
        var trigger = new EquipTaskEventTrigger { Mode = ETaskEventTriggerMode.Trigger, TriggerValue = new BBParameter<float> { value = 0.5f } };
        trigger.EventHandlers.Add(events);
        fire.actionList = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel };
        fire.actionList.actions.Add(trigger);
        var (fsm, session, _) = Machine(fire, State("idle", 5f));
        session.EntityTime = 100f;

        fsm.Think(0.3f, session);
        fsm.Think(0.3f, session);
        fsm.Think(0.3f, session);

        Assert.Single(events.Times);
        Assert.Equal(98f, events.Times[0], 3);
    }
}
