/*
 * An attack intention that stores a perceived target and its transform through SetData. Each Think
 * marks the action Completed and requests a Frame-speed rethink.
 */
using System;
using UnityEngine;

[Pool(10, false)]
public class AIActionAttackGround : AIBaseAction, IIntentionAttack
{
    private IPerceivableObject _target;
    private Transform _targetTransform;

    public void SetData(IPerceivableObject target)
    {
        // A null reference, or a target whose Equals reports null, makes the action Impossible
        // before anything is stored.
        if (Equals(target, null) || target.Equals(null))
        {
            _status = EAIActionStatus.Impossible;
            return;
        }


        _target = target;
        // The transform stays null when the target has no GameObject, so the transform test in
        // Think is then false.
        _targetTransform = target.GetGameObject() != null ? _target.GetGameObject().transform : null;


    }

    public override EThinkSpeed Think(float deltaTime)
    {
        Success();

        if (_targetTransform)
        {
        }
        
        return EThinkSpeed.Frame;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;

    }



    private void Success()
    {
        _status = EAIActionStatus.Completed;
    }

    private void GiveUp()
    {
        _status = EAIActionStatus.Impossible;
    }
}
