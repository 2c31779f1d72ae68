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

    /// <summary>
    /// The machine as its asset holds it: the graph's serialised data lists the states (name, duration), each holding a
    /// transition to the next (the last to the first) with the state as its source, and the engine reads it back as it
    /// loads the asset. setup then edits the loaded graph before it starts.
    /// </summary>
    static EquipFSM Graph(System.Action<EquipFSM> setup, params (string name, float duration)[] states)
    {
        var written = new HashSet<int>();
        string Node(int i) => !written.Add(i) ? $"{{\"$ref\":\"{i}\"}}" :
            $"{{\"$id\":\"{i}\",\"$type\":\"EquipTickedState\",\"_name\":\"{states[i].name}\",\"Duration\":{{\"_value\":{states[i].duration.ToString(System.Globalization.CultureInfo.InvariantCulture)}}}," +
            $"\"_outConnections\":[{{\"$type\":\"NodeCanvas.StateMachines.FSMConnection\",\"_sourceNode\":{{\"$ref\":\"{i}\"}},\"_targetNode\":{Node((i + 1) % states.Length)}}}]}}";
        var graph = $"{{\"nodes\":[{string.Join(",", Enumerable.Range(0, states.Length).Select(Node))}],\"primeNode\":{{\"$ref\":\"0\"}}}}";
        var fsm = ScriptableObject.CreateInstance<EquipFSM>();
        JsonUtility.FromJsonOverwrite("{\"_serializedGraph\":" + Newtonsoft.Json.JsonConvert.ToString(graph) + "}", fsm);
        setup?.Invoke(fsm);
        return fsm;
    }

    static (EquipFSM fsm, EquipSession session, EquippedHandlerServer handler) Machine(System.Action<EquipFSM> setup, params (string name, float duration)[] states)
    {
        EngineLoop.Reset();
        var fsm = Graph(setup, states);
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
        var (fsm, session, handler) = Machine(null, ("draw", 0.98f), ("idle", 2f));

        fsm.Think(0.6f, session);
        fsm.Think(0.61f, session);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(2, state);
        Assert.Equal(0.115f, normalized, 3);
        // Begun 0.23 s (4.6 ticks) before tick 100: 0.4 into the tick before 96.
        Assert.Equal(new byte[] { 2 + 128, 51 }, ProxyUpdate(handler));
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

    [Fact]
    public void OneTickCrossingShortStatesReportsEachTransitionAndBumpsTheLoopIndexOnce()
    {
        var (fsm, session, handler) = Machine(null, ("a", 0.17f), ("b", 0.22f), ("c", 1f));

        fsm.Think(0.51f, session);

        fsm.GetStateData(out var state, out var normalized);
        Assert.Equal(3, state);
        Assert.Equal(0.12f, normalized, 3);
        // Begun 0.34 s and 0.12 s (6.8 and 2.4 ticks) before tick 100.
        Assert.Equal(new byte[] { 2, 25, 3 + 128, 76 }, ProxyUpdate(handler));
        Assert.Equal(1, fsm.LoopIndex);
    }

    [Fact]
    public void TimedTriggerFiresOnceWithTheTickTimeOfItsPoint()
    {
        var trigger = new EquipTaskEventTrigger { Mode = ETaskEventTriggerMode.Trigger, Scope = ETaskEventExecutionScope.ServerOwnerProxySerialized, TriggerValue = new BBParameter<float> { value = 0.5f } };
        var actions = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel };
        actions.actions.Add(trigger);
        var (fsm, session, handler) = Machine(f => ((EquipTickedState)f.allNodes[0]).actionList = actions, ("fire", 1f), ("idle", 5f));
        session.EntityTime = 100f;

        fsm.Think(0.31f, session);
        fsm.Think(0.31f, session);
        fsm.Think(0.31f, session);

        // Reached at 0.62 s, 0.12 s (2.4 ticks) before tick 100: 0.6 into the tick before 98.
        Assert.Equal(new byte[] { 127 + 128, 76 }, ProxyUpdate(handler));
    }

    /// <summary>
    /// A correction sets the state and its progress, then marks a trigger whose point is already past as fired: a 2 s
    /// state corrected to 1.5 s is past its 1 s point, a 0.5 s state corrected to 0.15 s is short of its 0.25 s point.
    /// </summary>
    [Theory]
    [InlineData(2f, 0.75f, false)]
    [InlineData(0.5f, 0.3f, true)]
    public void CorrectionMarksTheTimedTriggerFiredOnlyWhenItsPointIsPast(float duration, float normalized, bool fires)
    {
        var trigger = new EquipTaskEventTrigger { Mode = ETaskEventTriggerMode.Trigger, Scope = ETaskEventExecutionScope.ServerOwnerProxySerialized, TriggerValue = new BBParameter<float> { value = 0.5f } };
        var actions = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel };
        actions.actions.Add(trigger);
        var (fsm, session, handler) = Machine(f => ((EquipTickedState)f.allNodes[0]).actionList = actions, ("fire", duration), ("idle", 5f));

        fsm.SetStateData(1, normalized);
        fsm.OnCorrection();
        fsm.Think(0.15f, session);

        Assert.Equal(fires, ProxyUpdate(handler).Length > 0);
    }

    /// <summary>
    /// A weapon equipped on the server from slot 0, whose machine reloads at 0.1 s from the ammo in the entity's
    /// inventory; the count loaded is kept on the item when it is unequipped, whether or not the ammo display is hidden.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AReloadedWeaponKeepsItsLoadedAmmoWhenUnequipped(bool hideAmmoUI)
    {
        using (var world = new ItemWorld())
        {
            var reload = new EquipTaskEventTrigger { Mode = ETaskEventTriggerMode.Trigger, Scope = ETaskEventExecutionScope.ServerOwnerProxyPredicted, TriggerValue = new BBParameter<float> { value = 0.5f } };
            reload.EventHandlers.Add(new ReloadClipEventHandler());
            var actions = new ActionList { executionMode = ActionList.ActionsExecutionMode.ActionsRunInParallel };
            actions.actions.Add(reload);
            var fsm = Graph(f =>
            {
                ((EquipTickedState)f.allNodes[0]).actionList = actions;
                f.localBlackboard.AddVariable<int>("WeaponAmmoCount");
                f.localBlackboard.AddVariable<int>("StorageAmmoCount");
            }, ("reload", 0.2f), ("idle", 5f));
            var rifle = ScriptableObject.CreateInstance<ItemGeneratorStaticAsset>();
            rifle.Components.Add(new ItemComponentEquipProvider { StateMachineName = fsm });
            rifle.Components.Add(new ItemComponentAmmoConfig { AmmoType = world.Rope, DefaultMaxAmmo = 5, HideAmmoUI = hideAmmoUI });
            var storage = world.Storage(20);
            foreach (var type in new[] { typeof(EntityReferenceCache), typeof(NetworkEntityManagerBase), typeof(CharacterMotorSimple), typeof(PlayerCamera), typeof(EquippedHandlerServer) })
                storage.gameObject.AddComponent(type);
            world.Host(storage);
            var weapon = GlobalItemManager.Instance.CreateItem(rifle);
            storage.SetSlot(0, weapon);
            world.Stack(storage, 1, 20);
            var handler = storage.GetComponent<EquippedHandlerServer>();

            var motor = storage.GetComponent<CharacterMotorSimple>();
            for (int i = 0; i < 6; i++) handler.Think(0.05f, ref motor.InputControls);
            handler.TryUnEquipItem();

            Assert.Equal(5, weapon.GetComponent<ItemComponentAmmoStorage>().CurrentAmmo);
            Assert.Equal(15, storage.GetSlot(1).StackSize);
        }
    }
}
