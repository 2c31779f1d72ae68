/*
 * Runs a nested action once, the first time the equip state's normalized time passes a threshold.
 * SetState must supply the state before any update.
 */
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.Serialization;

[SDKScript(Full = true)]
public class ActionTaskAfterNormalizedTime : ActionTask, IEquipTaskSetParent
{
    [HideInInspector]
    public ActionTask Task;
    public float NormalizedTime;
    
    private bool _hasFired;
    private EquipTickedState _state;

    public void SetState(EquipTickedState state)
    {
        _state = state;
    }

    protected override string OnInit() {
        if (Task != null) {
            Task.SetOwnerSystem(ownerSystem);
        }
        return base.OnInit();
    }
    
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
        
        // The comparison is strictly greater, so with NormalizedTime 0.5 it fires only once time
        // passes 0.5. _hasFired then blocks repeats until the next execute.
        if (_state.GetNormalizedTime() > NormalizedTime)
        {
            _hasFired = true;
            Task.ExecuteAction(agent, blackboard);
        }
    }
}
