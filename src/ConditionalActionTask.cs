/*
 * Polls a condition on each update and runs a nested action the first time the condition holds, at
 * most once per execution.
 */
using System;
using NodeCanvas.Framework;
using ParadoxNotion;
using UnityEngine;
using Action = NodeCanvas.BehaviourTrees.Action;

[SDKScript(Full = true)]
public class ConditionalActionTask : ActionTask
{
    public ConditionTask Condition;
    public ActionTask Task;
    
    private bool _hasFired;
    
    protected override void OnExecute()
    {
        _hasFired = false;
    }

    protected override void OnUpdate(float deltaTime = 1f)
    {
        if (_hasFired)
        {
            return;
        }
    
        if (Condition.CheckCondition(this.agent, this.blackboard))
        {
            Task.ExecuteAction(agent, blackboard);
            // This is set only after the action runs. Later updates then skip the action even
            // while the condition stays true.
            _hasFired = true;
        }
    }
}
