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
    /// <summary>
    /// What the server's handler sends proxies: per transition the new state's index and the fraction of a tick, in
    /// 128ths, at which it began; 127 in place of the index for the state's first event; the latest pair flagged by 128.
    /// </summary>
    static byte[] ProxyUpdate(EquippedHandlerServer handler)
    {
        var stream = new uLink.BitStream(false);
        handler.WriteProxyUpdate(stream);
        return stream._data.Take(stream.ByteLength).ToArray();
    }

    static EquipTickedState State(string name, float duration) =>
        new EquipTickedState { name = name, Duration = new BBParameter<float> { value = duration } };

    static void Connect(Node from, Node to)
    {
        var c = new FSMConnection { targetNode = to };
        typeof(Connection).GetField("_sourceNode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, from);
        from.outConnections.Add(c);
    }

    static (EquipFSM fsm, EquipSession session, EquippedHandlerServer handler) Machine(params EquipTickedState[] states)
    {
        EngineLoop.Reset();
        var fsm = ScriptableObject.CreateInstance<EquipFSM>();
        fsm.localBlackboard = new BlackboardSource();
        foreach (var s in states) { s.graph = fsm; fsm.allNodes.Add(s); }
        for (var i = 0; i < states.Length; i++) { Connect(states[i], states[(i + 1) % states.Length]); }
        fsm.primeNode = states[0];
        var entity = new GameObject("equip");
        entity.AddComponent<Inventory>();
        entity.AddComponent<NetworkEntityManagerBase>().EntityTime = 100;
        entity.AddComponent<EntityReferenceCache>();
        var handler = entity.AddComponent<EquippedHandlerServer>();
        var session = new EquipSession { ExecutionSource = EEventExecutionSource.StandardTickServer, Handler = handler, StateMachine = fsm };
        fsm.StartGraph(handler, fsm.localBlackboard);
        return (fsm, session, handler);
    }

    [Fact]
    public void LeftoverTickTimeCarriesIntoTheNextStateAndTransitionsAreReportedWithTheirIndex()
    {
        var (fsm, session, handler) = Machine(State("draw", 1f), State("idle", 2f));

        fsm.Think(0.6f, session);
        fsm.Think(0.61f, session);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(2, state);
        Assert.Equal(0.105f, normalized, 3);
        // Begun 0.21 s (4.2 ticks) before tick 100: 0.8 into the tick before 96.
        Assert.Equal(new byte[] { 2 + 128, 102 }, ProxyUpdate(handler));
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

    [Fact]
    public void OneTickCrossingShortStatesReportsEachTransitionAndBumpsTheLoopIndexOnce()
    {
        var (fsm, session, handler) = Machine(State("a", 0.2f), State("b", 0.2f), State("c", 1f));

        fsm.Think(0.51f, session);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(3, state);
        Assert.Equal(0.11f, normalized, 3);
        // Begun 0.31 s and 0.11 s (6.2 and 2.2 ticks) before tick 100.
        Assert.Equal(new byte[] { 2, 102, 3 + 128, 102 }, ProxyUpdate(handler));
        Assert.Equal(1, fsm.LoopIndex);
    }

    [Fact]
    public void TimedTriggerFiresOnceWithTheTickTimeOfItsPoint()
    {
        var fire = State("fire", 1f);
        var trigger = new EquipTaskEventTrigger { Mode = ETaskEventTriggerMode.Trigger, Scope = ETaskEventExecutionScope.ServerOwnerProxySerialized, TriggerValue = new BBParameter<float> { value = 0.5f } };
        fire.actionList = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel };
        fire.actionList.actions.Add(trigger);
        var (fsm, session, handler) = Machine(fire, State("idle", 5f));
        session.EntityTime = 100f;

        fsm.Think(0.31f, session);
        fsm.Think(0.31f, session);
        fsm.Think(0.31f, session);

        // Reached at 0.62 s, 0.12 s (2.4 ticks) before tick 100: 0.6 into the tick before 98.
        Assert.Equal(new byte[] { 127 + 128, 76 }, ProxyUpdate(handler));
    }
}
