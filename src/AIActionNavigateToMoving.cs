/*
 * Follows a moving target plus an offset by wrapping one navigate intention and retargeting it.
 * Think creates that child on first use and delegates to it; once the child stops running, this
 * action takes on the child's status. Each PositionChanged event from the target predicts where
 * the target will be, leading by up to 3 seconds of its velocity. When that prediction has drifted
 * far enough from the last path target, the child is re-pathed. OnDestroy removes the event
 * handler.
 */
using UnityEngine;

[Pool(10, false)]
public class AIActionNavigateToMoving : AIBaseAction, IIntentionNavigateToMoving
{
    private ITrackedObject _target;
    private Vector3 _lastPathTarget;
    private float _distanceTolerace;
    private IIntentionNavigate _moveAction;

    /// <summary>
    /// The lead time is the distance moved since the last path divided by 5, capped at 3 seconds. A
    /// target that moved 10 units gets a 2-second lead; one that moved 30 gets 3.
    /// </summary>
    private const float _repathDistancePercent = 0.15f;
    private const float _leadMax = 3f;
    private const float _averageTravelSpeed = 5f;
    private EAIIntentionUrgency _urgency;
    private IVelocityProvider _targetVelocityProvider;
    private Vector3 _offset;

    private Vector3 GetTargetPositionWithOffset()
    {
        return _target.GetCachedPosition() + _offset;
    }

    public void SetData(ITrackedObject target, Vector3 offset, float distanceTolerance, EAIIntentionUrgency urgency)
    {
        if (Equals(target, null) || target.Equals(null))
        {
            _status = EAIActionStatus.Impossible;
            return;
        }

        _urgency = urgency;
        _target = target;
        // Without a velocity provider, the prediction is simply the current position plus the
        // offset.
        _targetVelocityProvider = _target.GetGameObject() != null ? _target.GetGameObject().GetComponentByInterface<IVelocityProvider>() : null;
        _distanceTolerace = distanceTolerance;
        _offset = offset;

        // Position updates, not Think, drive re-pathing. The handler is removed in OnDestroy.
        _target.PositionChanged += GetPositionChangeDelegate;
    }

    private void GetPositionChangeDelegate(ITrackedObject trackedObject)
    {
        // Events from any other object, such as an earlier target after a second SetData call,
        // cause the handler to unsubscribe itself and do nothing else.
        if (trackedObject != _target)
        {
            if (trackedObject.PositionChanged != null)
            {
                trackedObject.PositionChanged -= GetPositionChangeDelegate;
            }
            return;
        }
        EnsureOnTrack();
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        if (_childAction == null)
        {
            _childAction = GetNextAction();
        }
        EAIActionStatus childStatus = _childAction.GetStatus();

        if (childStatus != EAIActionStatus.Running)
        {
            // The action ends with the child's own status: Completed, Impossible or any other
            // non-running value.
            return GiveUp(childStatus);
        }

        return _childAction.Think(deltaTime);

    }

    protected override string GetDebugMessage()
    {
        return string.Format("Offset:{0}\n", _offset.ToString());
    }

    private void EnsureOnTrack()
    {
        // A position event can arrive before the first Think, so the child may also be built here.
        if (_childAction == null)
        {
            _childAction = GetNextAction();
        }

        float distanceFromLastTargetMode = Vector3.Distance(_lastPathTarget, GetTargetPositionWithOffset());
        Vector3 nextPos = PredictPosition(Mathf.Min(distanceFromLastTargetMode / _averageTravelSpeed, _leadMax));


       
        if (_entity.TrackedObject == null || _entity.TrackedObject.Equals(null))
        {
            _status = EAIActionStatus.Impossible;
            return;
        }

        if (_entity.TrackedObject.GetGameObject() == null)
        {
            _status = EAIActionStatus.Impossible;
            return;
        }

        // The re-path threshold is 15% of the distance from the offset agent position to the
        // prediction. For an agent 20 units away, the threshold is 3, so a last path target 4
        // units off the prediction triggers RecalculatePath.
        if (Vector3.Distance(_lastPathTarget, nextPos) >
            Vector3.Distance(_entity.TrackedObject.GetCachedPosition() + _offset, nextPos) * _repathDistancePercent)
        {
            _moveAction.RecalculatePath(nextPos);
            _lastPathTarget = nextPos;
        }
    }

    private Vector3 PredictPosition(float inTime)
    {
        Vector3 cachedPos = GetTargetPositionWithOffset();
        if (_targetVelocityProvider != null && !_targetVelocityProvider.Equals(null))
        {
            cachedPos = cachedPos + _targetVelocityProvider.GetVelocity() * inTime;
        }
        return cachedPos;
    }

    private EThinkSpeed GiveUp(EAIActionStatus childStatus)
    {
        _status = childStatus;
        if (_childAction == null)
        {
            DestroyAction(_childAction);
        }

        return EThinkSpeed.Fast;
    }

    private IAIIntention GetNextAction()
    {

        // The path target restarts at the target's current offset position whenever a new child is
        // built.
        _lastPathTarget = GetTargetPositionWithOffset();

        _moveAction = CreateAction<IIntentionNavigate>();


        if (_moveAction == null)
        {
            return null;
        }

        _moveAction.SetData(_lastPathTarget, _distanceTolerace, _urgency);

        return _moveAction;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        // No handler is removed when SetData rejected the target and none was stored.
        if (_target == null || _target.Equals(null))
        {
            return;
        }

        if(_target.PositionChanged != null)
        {
            _target.PositionChanged -= GetPositionChangeDelegate;
        }
    }
}
