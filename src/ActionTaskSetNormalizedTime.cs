/*
 * On every update, copies the equip state's normalized time into a blackboard float. SetState must
 * be called before the first update.
 */
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.Serialization;

[SDKScript(Full = true)]
public class ActionTaskSetNormalizedTime : ActionTask, IEquipTaskSetParent
{
    private EquipTickedState _state;
    public BBParameter<float> Target;

    public void SetState(EquipTickedState state)
    {
        _state = state;
    }
    
    protected override void OnUpdate(float deltaTime = 1f)
    {
        Target.value = _state.GetNormalizedTime();
    }
}
