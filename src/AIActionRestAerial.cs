/*
 * A rest intention for an aerial agent. While airborne, it runs a navigate child toward the ground
 * directly below, with tolerance 3. Once grounded, it destroys that child, adds 1 to 59 seconds of
 * rest time, and counts rest time down each Think at Slow speed. GetPriority is a constant 0.3.
 */
using UnityEngine;

public class AIActionRestAerial : AIBaseAction, IIntentionRest
{
    private float _restTimeLeft;

    private CharacterMotorAerialSimple _motor;

    public override void Initialize(AIEntity entity)
    {
        base.Initialize(entity);
        _motor = entity.GetComponentByInterface<CharacterMotorAerialSimple>();
    }

    public override EThinkSpeed Think(float deltaTime)
    {
        if (!_motor.IsGrounded)
        {
            if (_childAction == null)
            {
                _childAction = GetLandingAction();
            }

            // While airborne, the landing child's think speed is returned unchanged.
            return _childAction.Think(deltaTime);
        }

        // A child is still present only on the first grounded Think after a landing, so rest time
        // is added once per landing.
        if (_childAction != null)
        {
            DestroyAction(_childAction);
            _childAction = null;
            // The integer overload excludes the maximum, giving 1 to 59 seconds.
            _restTimeLeft += Random.Range(1, 60);
        }

        _restTimeLeft -= deltaTime;
        return EThinkSpeed.Slow;
    }

    protected override string GetDebugMessage()
    {
        return string.Empty;
    }

    private IAIIntention GetLandingAction()
    {
        IIntentionNavigate moveAction = CreateAction<IIntentionNavigate>();

        // The landing point keeps the current x and z and takes its height from the height tester
        // at that spot.
        Vector3 target = new Vector3(_entity.Transform.position.x, _entity.HeightTester.GetHeightAt(_entity.Transform.position.xz()),
            _entity.Transform.position.z);

        moveAction.SetData(target, 3, EAIIntentionUrgency.Normal);
        return moveAction;
    }

    public void LoseFocus()
    {
        // Dropping the landing child means a new descent is planned when the action next runs
        // while airborne.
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
        return 0.3f;
    }
}
