/*
 * Flies an aerial agent straight at one target point through its aerial control adapter. Each
 * Think updates the squared distance to the target, optionally ignoring height. It completes
 * inside the tolerance; otherwise it steers and counts ticks that gained less than one squared
 * unit. More than 10 such ticks in a row make the action Impossible. SetData must run before Think
 * or OnDestroy, because it looks up the control adapter and motor that Steer, Success, GiveUp and
 * OnDestroy use.
 */
using UnityEngine;

public class AIActionMoveAerial : AIBaseAction, IIntentionMove
{
    private int _badTickLimit = 10;
    private float _altitudeOfTarget;
    private int _badTicks;
    private bool _calculate2DDistance;

    private CharacterMotorAerialSimple _characterMotor;
    private AIControlAdapterAerialMovement _controlAdapter;

    private Vector3 _currentPosition;
    private float _deltaDistance;

    private float _distanceToleranceSquared;
    private float _lastDistanceSquared;

    private Vector3 _targetPosition;
    private EAIIntentionUrgency _urgency;

    public override EThinkSpeed Think(float deltaTime)
    {
        if (!_entity || _entity.Equals(null))
        {
            _status = EAIActionStatus.Completed;
            return EThinkSpeed.Frame;
        }

        CalculateDistance();

        if (_lastDistanceSquared < _distanceToleranceSquared)
        {
            Success();
            return EThinkSpeed.Frame;
        }

        Steer();

        // Check if we are un-progressing
        if (_deltaDistance < 1)
        {
            // _deltaDistance is a drop in squared distance. Going from 100 to 99.5 is a drop of
            // 0.5, which counts as a bad tick; a drop of 1 or more resets the count.
            _badTicks++;
        }
        else
        {
            _badTicks = 0;
        }

        if (_badTicks > _badTickLimit)
        {
            GiveUp();
            return EThinkSpeed.Frame;
        }

        // Thinking slows within twice the squared tolerance, roughly 1.41 times the distance. With
        // tolerance 2 (squared 4), Slow applies below a squared distance of 8.
        return (_lastDistanceSquared < (_distanceToleranceSquared * 2)) ? EThinkSpeed.Slow : EThinkSpeed.Normal;
    }  

    protected override string GetDebugMessage()
    {
        return string.Format("Targ: {0}\nDist: {1}\nStat:{2}\nDelta:{3}", _targetPosition, Mathf.Sqrt(_lastDistanceSquared), _status, _deltaDistance);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        _controlAdapter.Stop();
    }

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);
        // Per-use state is reset here; SetData may turn the 2D flag back on.
        _calculate2DDistance = false;

        _badTicks = 0;
    }

    public void SetData(Vector3 targetPosition, float distanceTolerance, EAIIntentionUrgency urgency, params bool[] parameters)
    {
        _urgency = urgency;
        _targetPosition = targetPosition;
        _distanceToleranceSquared = distanceTolerance * distanceTolerance;
        _controlAdapter = _entity.GetComponent<AIControlAdapterAerialMovement>();
        _characterMotor = _entity.gameObject.GetComponent<CharacterMotorAerialSimple>();

        // This is the target's height above the ground at its x and z. Steer uses it to decide
        // whether a low target calls for an extra flap near the ground.
        _altitudeOfTarget = _targetPosition.y - _entity.HeightTester.GetHeightAt(_targetPosition.xz());

        // Passing any flag, true or false, turns on 2D distance; only the count of flags is
        // checked.
        if (parameters.Length > 0)
        {
            _calculate2DDistance = true;
        }
    }

    private void CalculateDistance()
    {
        _currentPosition = _entity.TrackedObject.GetCachedPosition();

        float distance = (_targetPosition - _currentPosition).sqrMagnitude;

        if (_calculate2DDistance)
        {
            distance = (_targetPosition.xz() - _currentPosition.xz()).sqrMagnitude;
        }

        // The value is positive when the agent got closer. On the first tick of a new instance the
        // previous value is 0, so the delta is negative and counts as a bad tick.
        _deltaDistance = _lastDistanceSquared - distance;
        _lastDistanceSquared = distance;
    }

    private void Steer()
    {
        // Controls are cleared every tick, so only the orders issued below take effect.
        _controlAdapter.ResetControls();
        _controlAdapter.SetAimTarget(_targetPosition);
        _controlAdapter.FlyForward();

        // Basic maneuvers
        Vector3 positionOfEntity = _entity.TrackedObject.GetCachedPosition();
        if (positionOfEntity.y < _targetPosition.y || _characterMotor.IsGrounded)
        {
            _controlAdapter.Flap();
        }

        // Aggressive maneuvers
        Vector3 delta = _targetPosition - _currentPosition;

        // This is the far case: squared distance greater than the squared current air speed,
        // meaning farther than CurrentAirSpeed units from the target.
        if (delta.sqrMagnitude > _characterMotor.CurrentAirSpeed * _characterMotor.CurrentAirSpeed)
        {
            // An extra flap is given when on the ground, or when the target sits under 2 units
            // above ground while the agent is below altitude 5.
            if(_characterMotor.IsGrounded || (_altitudeOfTarget < 2 && _characterMotor.CurrentAltitude < 5))
            {
                _controlAdapter.Flap();
            }

            // The agent drops when within 5 units horizontally (squared 25) and above the target.
            if ((_targetPosition.xz() - _currentPosition.xz()).sqrMagnitude < 25 && _targetPosition.y < _currentPosition.y)
            {
                _controlAdapter.Drop();
            }
        }
        else
        {
            // In the near case the move completes inside the tolerance. Otherwise it slows unless
            // urgency is Urgent, and it drops if above the target while airborne.
            if (_lastDistanceSquared < _distanceToleranceSquared)
            {
                Success();
                return;
            }
            else if (_urgency != EAIIntentionUrgency.Urgent)
            {
                _controlAdapter.Slow();
            }

            Vector3 myDelta = _entity.TrackedObject.GetCachedPosition();
            if (myDelta.y > _targetPosition.y && !_characterMotor.IsGrounded)
            {
                _controlAdapter.Drop();
            }
        }

        // Both vectors are flattened to x and z, and their lengths can fall below 1. An absolute
        // dot under 0.15 therefore means the target lies nearly to the side, or the vectors are
        // mostly vertical, and the agent slows.
        float dot = Vector2.Dot(_entity.Transform.forward.xz(), (_entity.TrackedObject.GetCachedPosition() - _targetPosition).normalized.xz());
        dot = Mathf.Abs(dot);

        bool closeFacing = dot < 0.15f;

        if (closeFacing)
        {
            _controlAdapter.Slow();
        }

    }

    private void Success()
    {
        _status = EAIActionStatus.Completed;
        _controlAdapter.Stop();
    }

    private void GiveUp()
    {
        _status = EAIActionStatus.Impossible;
        _controlAdapter.Stop();
    }
}
