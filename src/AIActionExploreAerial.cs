/*
 * Runs an idle exploring intention for a flying entity by starting wander child actions one after
 * another. Its priority decays toward a floor of 0.2 and gains a very small bonus on grid cells
 * the entity feels negative about.
 */
using System;
using UnityEngine;
public class AIActionExploreAerial : AIBaseAction, IIntentionExplore
{
    private float _magnitude = 0.2f;
    public void ExplicitExplore(Vector3 position)
    {
        // The target is moved onto the height reported at its x/z position; a NaN height means no
        // usable ground, so the move is skipped.
        position = new Vector3(position.x, _entity.HeightTester.GetHeightAt(position.xz()), position.z);
        if (float.IsNaN(position.y))
        {
            return;
        }
        _entity.ControlAdapter.MoveTowards(position, EAIIntentionUrgency.Lazy);
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        // The priority falls by 0.05 per second (deltaTime / 20) but never below 0.2.
        _magnitude = Mathf.Clamp(_magnitude -= deltaTime / 20, 0.2f, float.MaxValue);
        if (_childAction == null && _status == EAIActionStatus.Running)
        {
            _magnitude = 0.2f;
            _childAction = GetWanderAction();
        }
        // A child that has finished or failed is destroyed here, and the next Think creates a new
        // wander action.
        if (_childAction == null || _childAction.GetStatus() != EAIActionStatus.Running)
        {
            DestroyAction(_childAction);
            _childAction = null;
        }
        else
        {
            return _childAction.Think(deltaTime);
        }
        return EThinkSpeed.Normal;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }

    private IAIIntention GetWanderAction()
    {
        var action = CreateAction<IIntentionWander>();
        if (action == null)
        {
            return null;
        }
        return action;
    }

    public void LoseFocus()
    {
        if (_childAction != null)
        {
            DestroyAction(_childAction);
            _childAction = null;
        }
    }

    public void GainFocus()
    {
    }

    public float GetPriority()
    {
        var place = _perception.GetRelationship(_entity.TrackedObject.GetGridPosition());
        if (place == null)
        {
            return _magnitude;
        }
        var sentiment = place.CurrentSentiment;
        // Only negative sentiment adds anything: a sentiment of -40 clamps to 0.5 and then gives
        // 0.0025. Positive sentiment adds 0.
        var sentimentWithinRange = Mathf.Clamp((-1 * sentiment), 0, 0.5f) / 200;

        return _magnitude + sentimentWithinRange;
    }
}
