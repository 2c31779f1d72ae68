/*
 * A flee intention that keeps ordering the control adapter to flee from the attacker's game
 * object, for up to 20 seconds of accumulated think time. It completes when that time runs out or
 * the attacker reference is gone. It becomes Impossible when the attacker no longer has a game
 * object.
 */
using System;
using UnityEngine;

public class AIActionFlee : AIBaseAction, IIntentionFlee
{
    private ITrackedObject _attacker;
    private float _fleeTimeRemaining;

    public void SetData(ITrackedObject target, Vector3 velocity, int distToFlee)
    {
        if (Equals(target, null) || target.Equals(null))
        {
            _status = EAIActionStatus.Impossible;
            return;
        }

        _attacker = target;
        // Every SetData call restarts the countdown at 20 seconds.
        _fleeTimeRemaining = 20;
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        // A missing attacker ends the flee as Completed rather than Impossible.
        if (_attacker == null || _attacker.Equals(null))
        {
            _status = EAIActionStatus.Completed;
            return EThinkSpeed.Frame;
        }

        _fleeTimeRemaining -= deltaTime;

        if (_fleeTimeRemaining <= 0)
        {
            _status = EAIActionStatus.Completed;
            return EThinkSpeed.Frame;
        }

        // The cast makes the comparison use Unity's overloaded ==, which also treats a destroyed
        // game object as null.
        if(_attacker == null || _attacker.Equals(null) || ((UnityEngine.Object)_attacker.GetGameObject()) == null)
        {
            _status = EAIActionStatus.Impossible;
            return EThinkSpeed.Frame;
        }

        _entity.ControlAdapter.Flee(_attacker.GetGameObject());

        return EThinkSpeed.Slow;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;

    }

}
