/*
 * Runs an eat intention by handing all the work to a child attack-character action aimed at the
 * stored target. Once that child reports Completed, this action marks itself Completed and
 * destroys the child. SetData must run before Think: a null target makes the action Impossible,
 * and Think then idles at Normal speed.
 */
using System;
using UnityEngine;
internal class AIActionCarnivoreEat : AIBaseAction, IIntentionEat
{
    private IPerceivableObject _target;

    public void SetData(IPerceivableObject target)
    {
        // object.Equals catches a real null reference, and target.Equals(null) also catches
        // objects whose own Equals reports equality with null.
        if (object.Equals(target, null) || target.Equals(null))
        {
            _status = EAIActionStatus.Impossible;
            return;
        }
        _target = target;
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        if (_childAction != null && _childAction.GetStatus() == EAIActionStatus.Completed)
        {
            Success();
            return EThinkSpeed.Frame;
        }
        else if (_status == EAIActionStatus.Running && _target != null)
        {
            if (_childAction == null)
            {
                // The child is created lazily on the first running think; if creation returns
                // null, the next think simply tries again.
                _childAction = GetNextAction();
                if (_childAction == null)
                {
                    return EThinkSpeed.Normal;
                }
            }
            // Whatever think speed the attack child asks for is passed straight up to the entity's
            // action loop.
            return _childAction.Think(deltaTime);
        }
        return EThinkSpeed.Normal;
    }

    private void Success()
    {
        _status = EAIActionStatus.Completed;
        DestroyAction(_childAction);
        _childAction = null;
    }

    private IAIIntention GetNextAction()
    {
        if (_target == null)
        {
            return null;
        }
        var action = CreateAction<IIntentionAttackCharacter>();
        if (action == null)
        {
            return null;
        }
        action.SetData(_target);
        return action;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }
}
