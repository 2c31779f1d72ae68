/*
 * Turns AI requests into InputControls flags for an aerial motor. Flap sets Jump, Drop sets
 * Crouch, Slow sets Backward and FlyForward sets Forward, while Stop and ResetControls clear the
 * flags. Start must run before any other call, because it creates the control set and fetches the
 * motor. The ground-style IAIControlAdapter members do not act here: MoveTowards returns false,
 * and AttackTarget and Flee are empty.
 */
using UnityEngine;

public class AIControlAdapterAerialMovement : HurtMonoBehavior, IAIControlAdapter
{
	private InputControls _controls;
	private CharacterMotorAerialSimple _motor;

	public void Start()
	{
		_motor = GetComponent<CharacterMotorAerialSimple>();
		_controls = new InputControls();
		_controls.DirectionVector = Vector3.forward;
		_motor.AimTarget = Vector3.forward;
	}

	public void SetAimTarget(Vector3 targetPosition)
	{
		// The aim target is stored as a unit direction from this transform, not as a world point.
		_motor.AimTarget = (targetPosition - transform.position).normalized;
	}

	public void ResetControls()
	{
		// Unlike Stop, this also clears Sprint.
		_controls.Forward = false;
		_controls.Backward = false;
		_controls.StrafeLeft = false;
		_controls.StrafeRight = false;
		_controls.Jump = false;
		_controls.Sprint = false;
		_controls.Crouch = false;
	}

	public void FlyForward()
	{
		_controls.Forward = true;
	}

	#region IAIControlAdapter

	public bool MoveTowards(Vector3 targetPosition, EAIIntentionUrgency urgency)
	{
		return false;
	}

	public void AttackTarget(GameObject target)
	{
	}

	public void Flee(GameObject fromObject)
	{
	}

	public EGroundMovementState State { get; set; }

	public TargetKilledEvent TargetKilled { get; set; }

	#endregion

	public void Flee(Vector3 fromPosition)
	{
	}

	public void Stop()
	{
		_controls.Jump = false;
		_controls.Forward = false;
		_controls.Backward = false;
		_controls.StrafeLeft = false;
		_controls.StrafeRight = false;
		_controls.Crouch = false;
	}

	public void Flap()
	{
		_controls.Crouch = false;
		_controls.Jump = true;
	}

	public void Update()
	{
		// The direction vector is renormalized every frame, so it stays unit length.
		_controls.DirectionVector.Normalize();
	}

	public void Drop()
	{
		_controls.Jump = false;
		_controls.Crouch = true;
	}

	public void Slow()
	{
		_controls.Backward = true;
	}

	public void ClearAttackState()
	{
	}
}
