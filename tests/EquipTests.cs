using System.Collections.Generic;
using System.Linq;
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

    /// <summary>
    /// The machine as its asset holds it: the graph's serialised data lists the states (name, duration), each holding a
    /// transition to the next (the last to the first) with the state as its source, and the engine reads it back as it
    /// loads the asset. setup then edits the loaded graph before it starts.
    /// </summary>
    static (EquipFSM fsm, EquipSession session, RecordingHandler handler) Machine(System.Action<EquipFSM> setup, params (string name, float duration)[] states)
    {
        EngineLoop.Reset();
        var written = new HashSet<int>();
        string Node(int i) => !written.Add(i) ? $"{{\"$ref\":\"{i}\"}}" :
            $"{{\"$id\":\"{i}\",\"$type\":\"EquipTickedState\",\"_name\":\"{states[i].name}\",\"Duration\":{{\"_value\":{states[i].duration.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}," +
            $"\"_outConnections\":[{{\"$type\":\"NodeCanvas.StateMachines.FSMConnection\",\"_sourceNode\":{{\"$ref\":\"{i}\"}},\"_targetNode\":{Node((i + 1) % states.Length)}}}]}}";
        var graph = $"{{\"nodes\":[{string.Join(",", Enumerable.Range(0, states.Length).Select(Node))}],\"primeNode\":{{\"$ref\":\"0\"}}}}";
        var fsm = ScriptableObject.CreateInstance<EquipFSM>();
        JsonUtility.FromJsonOverwrite("{\"_serializedGraph\":" + Newtonsoft.Json.JsonConvert.ToString(graph) + "}", fsm);
        setup?.Invoke(fsm);
        var handler = new GameObject("equip").AddComponent<RecordingHandler>();
        var session = new EquipSession { ExecutionSource = EEventExecutionSource.StandardTickServer, Handler = handler, StateMachine = fsm };
        fsm.StartGraph(handler, fsm.localBlackboard);
        return (fsm, session, handler);
    }

    [Fact]
    public void LeftoverTickTimeCarriesIntoTheNextStateAndTransitionsAreReportedWithTheirIndex()
    {
        var (fsm, session, handler) = Machine(null, ("draw", 1f), ("idle", 2f));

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
        var (fsm, session, _) = Machine(f => ((EquipTickedState)f.allNodes[1]).InheritNormalizedTime = true, ("aim", 2f), ("reload", 4f));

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
        var (fsm, session, handler) = Machine(null, ("a", 0.2f), ("b", 0.2f), ("c", 1f));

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
        var events = new RecordingEvent();
        var trigger = new EquipTaskEventTrigger { Mode = ETaskEventTriggerMode.Trigger, TriggerValue = new BBParameter<float> { value = 0.5f } };
        trigger.EventHandlers.Add(events);
        var actions = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel };
        actions.actions.Add(trigger);
        var (fsm, session, _) = Machine(f => ((EquipTickedState)f.allNodes[0]).actionList = actions, ("fire", 1f), ("idle", 5f));
        session.EntityTime = 100f;

        fsm.Think(0.3f, session);
        fsm.Think(0.3f, session);
        fsm.Think(0.3f, session);

        Assert.Single(events.Times);
        Assert.Equal(98f, events.Times[0], 3);
    }
}
