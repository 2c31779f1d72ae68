/*
 * Makes a ground agent wander by keeping one child navigate intention aimed at a point on the
 * ground. When there is no child, Think picks a random point up to 100 units away on x and z. It
 * delegates to that child while it runs and discards it once it stops. ExplicitExplore swaps in a
 * new destination unless the current one lies within 6 units. GetPriority returns a magnitude that
 * decays toward 0.2, plus a small boost where the agent's current place has negative sentiment.
 */
using UnityEngine;

public class AIActionExploreGround : AIBaseAction, IIntentionExplore
{
    /// <summary>
    /// Explore priority that Think lowers by deltaTime/20 each call, with a floor of 0.2. For
    /// example, 0.5 falls to 0.2 after 6 seconds of think time.
    /// </summary>
    private float _magnitude = 0.2f;


    public void ExplicitExplore(Vector3 position)
    {
        var pos = position;
        pos = new Vector3(pos.x, GetHeightAtPosition(pos), pos.z);

        // In this class only navigate actions are ever assigned to the child, which is what makes
        // the cast hold. A new point within 6 units (squared 36) of the current target is ignored.
        if (_childAction != null && (((IIntentionNavigate)_childAction).Target - pos).sqrMagnitude < 6*6)
        {
            return;
        }

        var moveAction = CreateAction<IIntentionNavigate>();
        if (moveAction == null)
        {
            return;
        }
        moveAction.SetData(pos, 2, EAIIntentionUrgency.Normal);
        // The old child is destroyed only after the replacement exists, so a failed CreateAction
        // leaves the current route in place.
        DestroyAction(_childAction);
        _childAction = moveAction;
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        _magnitude = Mathf.Clamp(_magnitude - deltaTime / 20, 0.2f, float.MaxValue);

        if (_childAction == null && _status == EAIActionStatus.Running)
        {
            _magnitude = 0.2f;
            _childAction = GetRandomExploreAction();
        }

        if (_childAction != null && _childAction.GetStatus() == EAIActionStatus.Running)
        {
            return _childAction.Think(deltaTime);
        }

        // A child that completed or became impossible is destroyed and cleared, so the next Think
        // picks a fresh point.
        DestroyAction(_childAction);
        _childAction = null;
        return EThinkSpeed.Normal;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }

    private IAIIntention GetRandomExploreAction()
    {
        Vector3 myPos = _entity.TrackedObject.GetCachedPosition();

        // The y of 500 is only a starting height for the downward ray; GetHeightAtPosition
        // replaces it with the ground height.
        Vector3 toExplore = myPos + new Vector3(Random.Range(-100,100), 500, Random.Range(-100, 100));
        toExplore = new Vector3(toExplore.x, GetHeightAtPosition(toExplore), toExplore.z);

        IIntentionNavigate moveAction = CreateAction<IIntentionNavigate>();
        if (moveAction == null)
        {
            return null;
        }

        moveAction.SetData(toExplore, 2, EAIIntentionUrgency.Normal);
        return moveAction;
    }

    private float GetHeightAtPosition(Vector3 pos)
    {
        RaycastHit hit;
        var mask = LayerMaskManager.AIExplore;
        Ray ray = new Ray(pos, Vector3.down);
        // The ray is cast downward up to 1000 units against the AIExplore layers. A point with no
        // ground within that range gets height 0.
        if (Physics.Raycast(ray, out hit, 1000, mask))
        {
            return hit.point.y;
        }

        return 0f;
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
        AIRelationshipPlace relationship = _perception.GetRelationship(_entity.TrackedObject.GetGridPosition());

        if (relationship == null)
        {
            return _magnitude;
        }

        float sentiment = relationship.CurrentSentiment;

        // Only negative sentiment adds anything. Sentiment -0.3 gives 0.3/200 = 0.0015, anything
        // at or below -0.5 caps at 0.0025, and positive sentiment adds 0.
        float sentimentAdditive = Mathf.Clamp(-1 * sentiment, 0, 0.5f) / 200;

        return _magnitude + sentimentAdditive;
    }
}
