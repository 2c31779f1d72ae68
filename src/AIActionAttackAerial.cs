/*
 * An attack-and-eat intention that stores a perceived target and caches its transform in SetData.
 * Each Think marks the action Completed and asks to be thought again next frame.
 */
using UnityEngine;

public class AIActionAttackAerial : AIBaseAction, IIntentionAttack, IIntentionEat
{
    private IPerceivableObject _target;
    private Transform _targetTransform;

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

    public void SetData(IPerceivableObject target)
    {
        // Equals(target, null) catches a plain null reference, and target.Equals(null) lets the
        // target's own Equals override report itself as null. In either case the action becomes
        // Impossible and no target is stored.
        if (Equals(target, null) || target.Equals(null))
        {
            _status = EAIActionStatus.Impossible;
            return;
        }


        _target = target;
        _targetTransform = target.GetGameObject() != null ? _target.GetGameObject().transform : null;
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
