/*
 * Navigates an aerial agent toward a target through intermediate waypoints. Each Think while
 * Running destroys the previous child and recomputes a waypoint from the avoidance sensors. It
 * then creates a fresh move intention toward that waypoint, so a child lives for one tick only.
 * Reaching the target within tolerance completes the action. After more than 10 child moves end
 * Impossible, the action gives up. SetData broadcasts a Moving message whose pace depends on
 * urgency.
 */
using UnityEngine;

public class AIActionNavigateAerial : AIBaseAction, IIntentionNavigate
{
    /// <summary>
    /// Counts child moves that ended Impossible. Once the count exceeds 10, the next Think gives
    /// up.
    /// </summary>
    private int _badThinks = 0;
    private bool _calculate2DDistance;
    private float _distanceTolerance;
    private Vector3 _nextWaypoint;
    private AIIRaycastAvoidanceSensors _sensors;
    private CharacterMotorAerialSimple _motor;
    private Vector3 _targetPosition;
    private EAIIntentionUrgency _urgency;

    /// <summary>
    /// Squared distance from the live transform, flattened to x and z when the 2D flag is set, for
    /// comparison against the squared tolerance.
    /// </summary>
    private float DistanceToTargetSqrd
    {
        get
        {
            if (_calculate2DDistance)
            {
                return (_entity.Transform.position.xz() - _targetPosition.xz()).sqrMagnitude;
            }

            return (_entity.Transform.position - _targetPosition).sqrMagnitude;
        }
    }

    /// <summary>
    /// Lets other intentions compare a proposed destination with the current one.
    /// </summary>
    public Vector3 Target
    {
        get
        {
            return _targetPosition;
        }
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        if (_status == EAIActionStatus.Running)
        {
            // Rebuilding the child every tick lets the waypoint follow fresh sensor readings.
            DestroyAction(_childAction);
            _childAction = GetNewMoveToWaypointAction();
            // A null child means either that the target was reached, with the status already set
            // to Completed, or that CreateAction failed.
            if (_childAction == null || _childAction.Equals(null))
            {
                return EThinkSpeed.Frame;
            }

            EThinkSpeed childSpeed = _childAction.Think(deltaTime);

            // This check runs after the child has thought, so the eleventh Impossible result ends
            // the action on the following Think.
            if(_badThinks > 10)
            {
                GiveUp();
                return EThinkSpeed.Frame;
            }

            EAIActionStatus childStatus = _childAction.GetStatus();
            switch (childStatus)
            {
                case EAIActionStatus.Impossible:
                    DestroyAction(_childAction);
                    _childAction = null;
                    _badThinks++;
                    return EThinkSpeed.Normal;
                case EAIActionStatus.Completed:
                    DestroyAction(_childAction);
                    _childAction = null;
                    return EThinkSpeed.Frame;
                case EAIActionStatus.Running:
                    return childSpeed;

                default:
                    return EThinkSpeed.Frame;
            }
        }

        DestroyAction(_childAction);
        return EThinkSpeed.Normal;
    }

    protected override string GetDebugMessage()
    {
        // The placeholders are out of order, so Dist shows argument 3 (the distance) and Stat
        // shows argument 2 (the status).
        return string.Format("Targ: {0}\nWay: {1}\nDist:{3}\nStat:{2}", _targetPosition, _nextWaypoint, _status, Mathf.Sqrt(DistanceToTargetSqrd));
    }

    private void GiveUp()
    {
        _status = EAIActionStatus.Impossible;

        DestroyAction(_childAction);
        _childAction = null;
    }

    public void RecalculatePath(Vector3 targetPosition)
    {
        _targetPosition = targetPosition;

        // AIActionNavigateToMoving calls this method directly, so a new target already within
        // tolerance completes the action here.
        if (DistanceToTargetSqrd < _distanceTolerance * _distanceTolerance)
        {
            _status = EAIActionStatus.Completed;
            return;
        }


        Vector3 pos = _entity.Transform.position;

        var dir = (_targetPosition - pos).normalized;

        // The waypoint lies at most the sensor range away, or nearer if the target is closer.
        float distanceToCheck = Mathf.Min(_sensors.DistanceLimit, Mathf.Sqrt(DistanceToTargetSqrd));

        // The sensor is cast along the current velocity, not toward the target.
        RaycastHit hit = _sensors.HitAt(_motor.CurrentVelocity, false);

        // A dotDir near 1 means the hit lies along the target direction. Below 0.9 the hit is
        // off-axis, and dir is bent along the surface normal.
        float dotDir = Mathf.Abs(Vector3.Dot(dir, (pos - hit.point).normalized));

        if (hit.distance >= _sensors.DistanceLimit)
        {
            Debug.Log("Clear path!");
        }
        else if (dotDir < 0.9f)
        {
            // Surfaces steeper than about 41 degrees (normal y below 0.75) push by the normal
            // scaled by hit distance. Flatter surfaces push by the unit normal.
            if (hit.normal.y < 0.75f)
            {
                dir += hit.normal * (hit.distance);
            }
            else
            {
                dir += hit.normal;
            }
        }

        // A hit distance of 20 gives a ratio of 0.8, one under 5 gives 0.95, and 100 or more gives
        // 0. Nearer hits therefore pull the waypoint faster toward the new point.
        float ratio = (1f - Mathf.Clamp(hit.distance / 100f, 0.05f, 1f));

        // The waypoint is smoothed from its previous value, which on a fresh instance is the
        // field's default of zero.
        _nextWaypoint = Vector3.Lerp(_nextWaypoint, pos + dir.normalized * distanceToCheck, ratio);

    }

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);

        _distanceTolerance = 0f;
        _targetPosition = Vector3.zero;
        _urgency = EAIIntentionUrgency.Normal;
        _calculate2DDistance = false;

        // The sensors are searched for by interface in child objects; the motor must be on the
        // entity's own game object.
        _sensors = _entity.gameObject.GetComponentByInterfaceInChildren<AIIRaycastAvoidanceSensors>();
        _motor = _entity.gameObject.GetComponent<CharacterMotorAerialSimple>();
    }

    public void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters)
    {
        // SetData with the same target returns early, keeping the earlier tolerance and urgency
        // and skipping the broadcast.
        if (targetPosition == _targetPosition)
        {
            return;
        }

        _targetPosition = targetPosition;
        _distanceTolerance = distanceTolerance;
        _urgency = urgency;

        // Unlike the move action, this reads the flag's value.
        if (parameters.Length > 0)
        {
            _calculate2DDistance = parameters[0];
        }

        float pace = 0f;

        // Lazy maps to 0.2, Normal to 5 and Urgent to 20. Any other urgency, such as Leap, leaves
        // the pace at 0.
        switch (_urgency)
        {
            case EAIIntentionUrgency.Lazy:
                pace = 0.2f;
                break;
            case EAIIntentionUrgency.Normal:
                pace = 5f;
                break;
            case EAIIntentionUrgency.Urgent:
                pace = 20f;
                break;
        }

        _entity.Communicator.BroadcastMessage(
            new AIMessage_Moving(_entity.TrackedObject.GetUID(), _targetPosition, pace));
    }

    private IAIIntention GetNewMoveToWaypointAction()
    {
        if (Vector3.SqrMagnitude(_entity.Transform.position - _targetPosition) < _distanceTolerance * _distanceTolerance)
        {
            _status = EAIActionStatus.Completed;
            return null;
        }

        RecalculatePath(_targetPosition);

        IIntentionMove moveAction = CreateAction<IIntentionMove>();
        if (moveAction == null)
        {
            return null;
        }

        // The child gets the waypoint with the same tolerance and urgency. No flags are passed, so
        // it measures 3D distance.
        moveAction.SetData(_nextWaypoint, _distanceTolerance, _urgency);


        return moveAction;
    }
}
