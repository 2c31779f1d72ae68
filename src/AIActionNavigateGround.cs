using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Plans a NavMesh path to the target and follows it corner by corner, each corner through move
/// children whose legs stay within the move's reach. Without a path the creature stays where it
/// is and the navigation is impossible.
/// </summary>
[Pool(100, false)]
public class AIActionNavigateGround : AIBaseAction, IIntentionNavigate
{
    private readonly NavMeshPath _path = new NavMeshPath();
    private Vector3[] _corners;
    private int _nextCorner;
    private float _distanceTolerance;
    private Vector3 _targetPosition;
    private EAIIntentionUrgency _urgency;
    private Vector3 _legEnd;

    // The move gives up past about 22.4 units (500 in squared distance) from where it measures, so
    // a leg is at most 20.
    private const float _legLength = 20f;

    public Vector3 Target
    {
        get
        {
            return _targetPosition;
        }
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        if (_status != EAIActionStatus.Running)
        {
            DestroyAction(_childAction);
            return EThinkSpeed.Normal;
        }

        if (_childAction == null)
        {
            // Past the last corner the target is reached.
            if (_corners == null || _nextCorner >= _corners.Length)
            {
                _status = EAIActionStatus.Completed;
                return EThinkSpeed.Frame;
            }

            IIntentionMove moveAction = CreateAction<IIntentionMove>();
            if (moveAction == null)
            {
                return EThinkSpeed.Frame;
            }

            _legEnd = Vector3.MoveTowards(_entity.TrackedObject.GetCachedPosition(), _corners[_nextCorner], _legLength);
            moveAction.SetData(_legEnd, _distanceTolerance, _urgency);
            _childAction = moveAction;
        }

        EThinkSpeed childSpeed = _childAction.Think(deltaTime);

        switch (_childAction.GetStatus())
        {
            case EAIActionStatus.Completed:
                DestroyAction(_childAction);
                // A corner is passed only by the leg that ended on it.
                if (_legEnd == _corners[_nextCorner])
                {
                    _nextCorner++;
                }
                return EThinkSpeed.Frame;
            case EAIActionStatus.Impossible:
                GiveUp();
                return EThinkSpeed.Frame;
            default:
                return childSpeed;
        }
    }

    protected override string GetDebugMessage()
    {
        return string.Format("Targ: {0}\nCorner: {1}/{2}\nStat:{3}", _targetPosition, _nextCorner, _corners == null ? 0 : _corners.Length, _status);
    }

    private void GiveUp()
    {
        _status = EAIActionStatus.Impossible;

        DestroyAction(_childAction);
    }

    /// <summary>
    /// Replaces the path from where the creature stands; the move toward the old path's corner is
    /// dropped.
    /// </summary>
    public void RecalculatePath(Vector3 targetPosition)
    {
        _targetPosition = targetPosition;
        DestroyAction(_childAction);

        if (!NavMesh.CalculatePath(_entity.Transform.position, _targetPosition, NavMesh.AllAreas, _path) || _path.status == NavMeshPathStatus.PathInvalid)
        {
            // No path: the creature stays where it is.
            _corners = null;
            _status = EAIActionStatus.Impossible;
            return;
        }

        // The first corner is the creature's own position, so following starts at the second.
        _corners = _path.corners;
        _nextCorner = 1;
    }

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);

        _corners = null;
        _nextCorner = 0;
        _distanceTolerance = 0f;
        _targetPosition = Vector3.zero;
        _urgency = EAIIntentionUrgency.Normal;
    }

    public void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters)
    {
        _distanceTolerance = distanceTolerance;
        _urgency = urgency;

        RecalculatePath(targetPosition);
    }
}
