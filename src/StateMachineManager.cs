/*
 * Pools EquipFSM graph instances, one queue per source asset. GetStateMachine reuses a queued
 * graph or instantiates a new one with the required blackboard variables added. ReturnStateMachine
 * stops the graph and resets its blackboard before queuing it again. The reset values are copied
 * from the source asset's blackboard the first time that asset is seen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StateMachinePoolData
{
    public readonly Queue<EquipFSM> Queue = new Queue<EquipFSM>();
    public readonly List<KeyValuePair<string, object>> DefaultsDictionary = new List<KeyValuePair<string, object>>();
}

public class StateMachineManager : Singleton<StateMachineManager>
{
    /// <summary>
    /// Keyed by the source asset. Each returned graph finds its entry through its Prefab field.
    /// </summary>
    private readonly Dictionary<EquipFSM, StateMachinePoolData> _stateMachinePool;

    public StateMachineManager()
    {
        _stateMachinePool = new Dictionary<EquipFSM, StateMachinePoolData>();
    }

    public EquipFSM GetStateMachine(EquipFSM asset)
    {
        StateMachinePoolData context = GetAssetContext(asset);
        // Pooled graphs come back as they were left by ReturnStateMachine: stopped and reset to
        // defaults.
        if (context.Queue.Count > 0)
        {
            // found one in the pool, lets use it
            EquipFSM state = context.Queue.Dequeue();
            return state;
        }
        // nothing pooled, lets make a new one
        EquipFSM graph = GameObject.Instantiate(asset);
        // New instances get SightedAmount, Input and SprintAmount if the asset does not define
        // them.
        if (graph.localBlackboard.GetVariable<float>("SightedAmount") == null)
        {
            graph.localBlackboard.AddVariable<float>("SightedAmount");
        }
        if (graph.localBlackboard.GetVariable<InputControls>("Input") == null)
        {
            graph.localBlackboard.AddVariable<InputControls>("Input");
        }
        if (graph.localBlackboard.GetVariable<float>("SprintAmount") == null)
        {
            graph.localBlackboard.AddVariable<float>("SprintAmount");
        }
        graph.UpdateReferences();
        // Recording the source asset lets ReturnStateMachine put the graph back in the right
        // queue.
        graph.Prefab = asset;
        return graph;
    }

    private StateMachinePoolData GetAssetContext(EquipFSM asset)
    {
        StateMachinePoolData poolData;
        // Creating the entry also captures the defaults, so they are copied once per asset and
        // come from the asset, not from an instance.
        if (!_stateMachinePool.TryGetValue(asset, out poolData))
        {
            poolData = new StateMachinePoolData();
            _stateMachinePool[asset] = poolData;
            SaveDefaults(asset.localBlackboard, poolData);
        }

        return poolData;
    }

    public void ReturnStateMachine(EquipFSM graph)
    {
        // Stop runs before the values are reset and the graph is queued, so a queued graph is
        // never still running.
        StateMachinePoolData context = GetAssetContext(graph.Prefab);
        graph.Stop(true);
        SetDefaults(graph.localBlackboard, context);
        context.Queue.Enqueue(graph);
    }
    
    /// <summary>
    /// Writes each saved value back by name, in the order it was saved.
    /// </summary>
    private void SetDefaults(NodeCanvas.Framework.Internal.BlackboardSource blackboard, StateMachinePoolData context)
    {
        for (int i = 0; i < context.DefaultsDictionary.Count; i++)
        {
            KeyValuePair<string, object> value = context.DefaultsDictionary[i];
            blackboard.SetValue(value.Key, value.Value);
        }
    }

    private void SaveDefaults(NodeCanvas.Framework.Internal.BlackboardSource blackboard, StateMachinePoolData context)
    {
        context.DefaultsDictionary.Clear();
        foreach (var item in blackboard.variables)
        {
            var pair = new KeyValuePair<string, object>(item.Key, item.Value.value);
            context.DefaultsDictionary.Add(pair);
        }
    }
}
