/*
 * Runs one networked character's movement for each simulation tick. Awake caches components,
 * NetworkStart resets everything, and Simulate is then called every tick. Simulate resolves
 * perspective and aim from InputControls, then either drives a vehicle or runs the land or water
 * movement, moves the controller, and applies fall damage and the crouch, sight and sprint
 * springs. Tick state that other code reads lives in the _state object exposed as State, while
 * velocity lives in _currentVelocity. Water colliders register through AddWaterCollider and
 * RemoveWaterCollider, and these feed the submersion fraction that picks land or water physics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CharacterMotorSimple : NetworkEntityComponentBase, IVelocityProvider, IBuoyancyObject
{
	public CharacterMotorConfiguration Config;
	[System.NonSerialized]
	public bool CanMove;
	[System.NonSerialized]
	public Transform PlayerCamera;
	[System.NonSerialized]
	public Transform PlayerRotationTransform;
	private CharacterControllerSlow _controller;
	[HideInInspector]
	private Vector3 _currentVelocity;
	public InputControls InputControls;
	private Vector3 _movingVector;
	public readonly CharMotorRewindDependantState _state;
	[System.NonSerialized]
	public EntityReferenceCache RefCache;
	private Transform _transform;
	private Vector3 _lastPosition;
	/// <summary>
	/// Time.time of the last tick the feet moved; UpdateVertical allows a jump when this is over 5
	/// seconds old, even if not grounded.
	/// </summary>
	private float _lastMovement;
	[System.NonSerialized]
	public LadderCollider Ladder;
	private bool _lockPerspective;
	/// <summary>
	/// Counts down once per UpdateVertical call; while it is non-zero, jumping is blocked.
	/// </summary>
	private int _jumpPenaltyTicks;
	[System.NonSerialized]
	public bool HasSightedWeapon;
	[System.NonSerialized]
	public VehiclePassenger InsideVehicle;
	[System.NonSerialized]
	public Quaternion RootRotationXCache;
	[System.NonSerialized]
	public Vector3 AimRotationEulerCache;
	[System.NonSerialized]
	public Quaternion RotationToAimDirectionCache;
	[System.NonSerialized]
	public Vector3 ClampedLookDirectionEuler;
	public UnityAction OnJump;
	/// <summary>
	/// Set after one "can't exit" alert so it is not repeated while Use stays held; cleared once
	/// input goes to the vehicle again.
	/// </summary>
	private bool _cantExitFlag;
	/// <summary>
	/// When false, Simulate keeps only the direction from the input and skips jump and crouch
	/// handling on land.
	/// </summary>
	private bool _canControl;
	public AppliedEntityBinaryEffect BrokenLegEffect;
	public EntityFluidEffectKey FallDamageEffectKey;
	[HideInInspector]
	public float PercentInWater;
	public HashSet<WaterCollider> InsideWaterColliders = new HashSet<WaterCollider>();
	[System.NonSerialized]
	public float SightedSpeed = 0.3f;
	public CharacterMotorSimple()
	{
		InputControls = default(InputControls);
		_state = new CharMotorRewindDependantState();
	}

	public float RunSpeed
	{
		get;
		set;
	}

	public CharMotorRewindDependantState State
	{
		get
		{
			return _state;
		}
	}

	public Vector3 CurrentVelocity
	{
		get
		{
			return _currentVelocity;
		}
		set
		{
			_currentVelocity = value;
		}
	}

	public bool IsGrounded
	{
		get
		{
			return _state.IsGrounded;
		}
		set
		{
			_state.IsGrounded = value;
		}
	}

	private void Awake()
	{
		RefCache = GetComponent<EntityReferenceCache>();
		_currentVelocity = Vector3.zero;
		_state.Perspective = EPerspective.FirstPerson;
		_transform = transform;
		_controller = GetComponent<CharacterControllerSlow>();
	}

	/// <summary>
	/// A handler that forces first person overrides the stored perspective for callers without
	/// changing it.
	/// </summary>
	public EPerspective GetPerspective()
	{
		if ((Object)RefCache.EquipHandlerSim != (Object)null && RefCache.EquipHandlerSim.RewindState.IsForceFirstPerson)
		{
			return EPerspective.FirstPerson;
		}
		return State.Perspective;
	}

	/// <summary>
	/// Clears the tick state for a fresh spawn; only the owning client points the camera at this
	/// object.
	/// </summary>
	protected override void NetworkStart()
	{
		base.NetworkStart();
		if (uLink.Network.isClient && networkView.isMine)
		{
			Object.FindObjectOfType<CameraManager>().SetTarget(base.gameObject);
		}
		CanMove = true;
		_canControl = true;
		ChangePerspective(_state.Perspective);
		_currentVelocity = Vector3.zero;
		InputControls = default(InputControls);
		_movingVector = Vector3.zero;
		_state.Reset();
		_lastPosition = Vector3.zero;
		_lastMovement = 0f;
		InsideWaterColliders.Clear();
		InsideVehicle = null;
		RootRotationXCache = Quaternion.identity;
		AimRotationEulerCache = Vector3.zero;
		RotationToAimDirectionCache = Quaternion.identity;
		// Spawning somewhere too low to stand forces a crouch; IsCrouching was just set, so the
		// crouching height is applied.
		if ((Object)_controller != (Object)null && !_controller.CanStandUp(Config.StandingCharacterControllerHeight))
		{
			_state.IsCrouching = true;
			_controller.SetHeight(_state.IsCrouching ? Config.CrouchingCharacterControllerHeight : Config.StandingCharacterControllerHeight);
		}
		_jumpPenaltyTicks = 0;
	}

	public void Simulate(float time)
	{
		// The position before the move; CalcInWaterPercent, UpdateStuck and the ladder code all
		// read this as the feet position.
		_state.LastSimulationPosition = _transform.position;
		if (InputControls.ChangePerspective)
		{
			// Inside a vehicle, a first-person direction is treated as vehicle-local and a
			// third-person one as world space, so a switch converts it and the look direction
			// stays the same.
			if ((Object)InsideVehicle != (Object)null && !uLink.Network.isServer)
			{
				if (_state.Perspective == EPerspective.FirstPerson)
				{
					InputControls.DirectionVector = InsideVehicle.GetVehicleTransform().TransformDirection(InputControls.DirectionVector);
				}
				else if (_state.Perspective == EPerspective.ThirdPerson)
				{
					InputControls.DirectionVector = InsideVehicle.GetVehicleTransform().InverseTransformDirection(InputControls.DirectionVector);
				}
			}
			// Flips between the two perspectives with int values 0 and 1.
			ChangePerspective((EPerspective)(((int)_state.Perspective + 1) % 2));
		}
		else
		{
			// Re-applying the current perspective refreshes the owning client's first-person
			// animation flag every tick.
			ChangePerspective(_state.Perspective);
		}
		// Quaternion.LookRotation cannot use a zero vector, so a missing direction becomes
		// forward.
		if (InputControls.DirectionVector == Vector3.zero)
		{
			InputControls.DirectionVector = Vector3.forward;
		}
		if (!CanMove)
		{
			return;
		}
		UpdateStuck();
		UpdateInputDirectionSim();
		// In a vehicle there is no friction and no controller move; UpdateVertical(false) only
		// counts ticks and handles crouch.
		if ((Object)InsideVehicle != (Object)null)
		{
			UpdateVertical(false);
			SimulateVehicle(time);
			CalcInWaterPercent();
			_state.IsInWater = (!IsGrounded && PercentInWater > 0.6f) || PercentInWater > 0.9f;
			DoWaterStats();
			return;
		}
		if (!_canControl)
		{
			InputControls = new InputControls
			{
				DirectionVector = InputControls.DirectionVector
			};
			if (_state.TicksSinceJump < 255)
			{
				_state.TicksSinceJump++;
			}
		}
		VerifyControllerHeight();
		CalcInWaterPercent();
		// Under half submerged the land physics run; otherwise the water physics run.
		if (PercentInWater < 0.5f)
		{
			// The order depends on BHopFriction. When it is off, a jump clears IsGrounded first,
			// so ApplyFriction returns early that tick. When it is on, friction runs while still
			// grounded and the jump impulse comes after.
			if (_canControl && !Singleton<GameManager>.Instance.ServerConfig.BHopFriction)
			{
				UpdateVertical(true);
			}
			ApplyFriction(time);
			if (_canControl && Singleton<GameManager>.Instance.ServerConfig.BHopFriction)
			{
				UpdateVertical(true);
			}
			UpdateVelocity(time, RootRotationXCache);
		}
		else
		{
			ApplyWaterFriction(time);
			UpdateVerticalWater();
			UpdateWaterVelocity(time, RootRotationXCache);
		}
		// Mostly submerged characters are forced into first person.
		if (PercentInWater > 0.5f)
		{
			ChangePerspective(EPerspective.FirstPerson);
		}
		DoWaterStats();
		// At 0.7 submerged, a grounded character is not in water but an airborne one is; above 0.9
		// both are.
		_state.IsInWater = (!IsGrounded && PercentInWater > 0.6f) || PercentInWater > 0.9f;
		// The grounded flag and normal are cleared so that only Move's out values set them for
		// this tick.
		ResetCollideFlags();
		_state.PreMoveVelocity = _currentVelocity;
		// The final argument is true only when not on a ladder and less than 20% submerged.
		_currentVelocity = _controller.Move(_currentVelocity, time, out _state.IsGrounded, out _state.GroundNormal, (Object)Ladder == (Object)null && PercentInWater < 0.2f);
		// Example: if Move turned a vertical speed of -10 into 0 on landing, the impact is 10
		// times FallImpactMultiplier. An airborne tick with no collision adds GravityVector.y
		// times time instead.
		float fallImpact = (_currentVelocity - _state.PreMoveVelocity).y * Config.FallImpactMultiplier + (_state.IsGrounded ? 0f : (Config.GravityVector.y * time));
		// Landing pushes the crouch spring downward, so the view dips by an amount tied to the
		// impact.
		_state.CrouchVelocity -= fallImpact;
		if ((Object)Ladder != (Object)null && _state.IsCrouching)
		{
			_state.CrouchVelocity = 0f;
		}
		ApplyFallDamage(fallImpact);
		IntegrateSprings(time);
	}

	/// <summary>
	/// Server only: above 80% submersion an oxygen continuous effect of 10 is added for this motor;
	/// otherwise it is removed.
	/// </summary>
	private void DoWaterStats()
	{
		if (uLink.Network.isServer)
		{
			IEntityFluidEffect fluidEffect = RefCache.Stats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.Oxygen);
			if (PercentInWater > 0.8f)
			{
				fluidEffect = RefCache.Stats.GetFluidEffect(Singleton<RuntimeAssetManager>.Instance.RefList.EntityEffectDatabase.Oxygen);
				fluidEffect.AddContinuousEffect(this, 10f);
			}
			else
			{
				fluidEffect.RemoveContinuousEffect(this);
			}
		}
	}

	/// <summary>
	/// Example: feet at y 10, height 2 and water at 11 give 0.5. InverseLerp clamps the result, so
	/// fully under is 1 and fully above is 0.
	/// </summary>
	private void CalcInWaterPercent()
	{
		if (InsideWaterColliders.Count > 0)
		{
			float waterMaxHeight = GetWaterMaxHeight();
			float feetY = _state.LastSimulationPosition.y;
			float currentHeight = _controller.CurrentHeight;
			PercentInWater = Mathf.InverseLerp(feetY, feetY + currentHeight, waterMaxHeight);
		}
		else
		{
			PercentInWater = 0f;
		}
	}

	/// <summary>
	/// Writes the results back into _state.AimRotation and InputControls.DirectionVector.
	/// </summary>
	public void UpdateInputDirectionSim()
	{
		UpdateInputDirection(ref _state.AimRotation, ref InputControls.DirectionVector, true);
	}

	/// <summary>
	/// Turns the look direction into an aim rotation and the rotation caches. Headlook builds on
	/// the previous aimDirection, so the body aim stays fixed while only the view turns. Vehicles
	/// add angle limits and lock levels.
	/// </summary>
	public void UpdateInputDirection(ref Quaternion aimDirection, ref Vector3 mouseDirection, bool forSim)
	{
		if ((Object)InsideVehicle != (Object)null)
		{
			RootRotationXCache = Quaternion.identity;
			EVehicleRotationLockLevel rotationLockLevel = InsideVehicle.GetRotationLockLevel();
			// Third person with a lock level below HeadlookLocked gives a free look, and the aim
			// resets to identity. This early return also leaves IsHeadLook unchanged.
			if (GetPerspective() == EPerspective.ThirdPerson && rotationLockLevel < EVehicleRotationLockLevel.HeadlookLocked)
			{
				ClampedLookDirectionEuler = Quaternion.LookRotation(mouseDirection).eulerAngles;
				AimRotationEulerCache = ClampedLookDirectionEuler;
				aimDirection = Quaternion.identity;
				return;
			}
			Vector3 lookEuler = VectorExtensions.Clamp360Ranges(Quaternion.LookRotation(mouseDirection).eulerAngles);
			Vector2 angleRestrictions = InsideVehicle.GetAngleRestrictions();
			// The restriction's y bounds pitch (Euler x) and its x bounds yaw (Euler y), both
			// symmetric about zero.
			ClampedLookDirectionEuler = new Vector3(Mathf.Clamp(lookEuler.x, 0f - angleRestrictions.y, angleRestrictions.y), Mathf.Clamp(lookEuler.y, 0f - angleRestrictions.x, angleRestrictions.x), lookEuler.z);
			Quaternion clampedRotation = Quaternion.Euler(ClampedLookDirectionEuler);
			mouseDirection = clampedRotation * Vector3.forward;
			if (rotationLockLevel == EVehicleRotationLockLevel.HeadlookLocked)
			{
				if (InputControls.Headlook)
				{
					// The look relative to the aim is clamped by HeadlookClamp. Example: with a
					// yaw clamp of 90, looking 120 degrees right of the aim gives 90.
					Quaternion headlookRotation = Quaternion.Inverse(aimDirection) * Quaternion.LookRotation(mouseDirection);
					Vector3 headlookEuler = VectorExtensions.Clamp360Ranges(headlookRotation.eulerAngles);
					Vector3 clampedHeadlook = new Vector3(Mathf.Clamp(headlookEuler.x, 0f - Config.HeadlookClamp.y, Config.HeadlookClamp.y), Mathf.Clamp(headlookEuler.y, 0f - Config.HeadlookClamp.x, Config.HeadlookClamp.x), headlookEuler.z);
					Quaternion finalRotation = aimDirection * Quaternion.Euler(clampedHeadlook);
					ClampedLookDirectionEuler = finalRotation.eulerAngles;
					mouseDirection = Quaternion.Euler(ClampedLookDirectionEuler) * Vector3.forward;
					if (!uLink.Network.isServer)
					{
						RotationToAimDirectionCache = aimDirection;
						AimRotationEulerCache = RotationToAimDirectionCache.eulerAngles;
						RootRotationXCache = Quaternion.AngleAxis(AimRotationEulerCache.y, Vector3.up);
					}
				}
				else
				{
					// Without headlook in a HeadlookLocked seat, the aim resets to identity; the
					// mouse direction is reset only outside simulation.
					aimDirection = Quaternion.identity;
					RotationToAimDirectionCache = aimDirection;
					ClampedLookDirectionEuler = Vector3.forward;
					AimRotationEulerCache = RotationToAimDirectionCache.eulerAngles;
					RootRotationXCache = Quaternion.AngleAxis(AimRotationEulerCache.y, Vector3.up);
					if (!forSim)
					{
						mouseDirection = Vector3.forward;
					}
				}
			}
			else if (rotationLockLevel <= EVehicleRotationLockLevel.EquipLocked)
			{
				aimDirection = clampedRotation;
				RotationToAimDirectionCache = aimDirection;
				AimRotationEulerCache = RotationToAimDirectionCache.eulerAngles;
				RootRotationXCache = Quaternion.identity;
				ClampedLookDirectionEuler = AimRotationEulerCache;
			}
			// Only an unrestricted seat keeps yaw in the root rotation, so movement input turns
			// with the aim.
			if (rotationLockLevel == EVehicleRotationLockLevel.Unrestricted)
			{
				RootRotationXCache = Quaternion.AngleAxis(AimRotationEulerCache.y, Vector3.up);
			}
			return;
		}
		if (InputControls.Headlook)
		{
			Quaternion headlookRotation = Quaternion.Inverse(aimDirection) * Quaternion.LookRotation(mouseDirection);
			Vector3 headlookEuler = VectorExtensions.Clamp360Ranges(headlookRotation.eulerAngles);
			Vector3 clampedHeadlook = new Vector3(Mathf.Clamp(headlookEuler.x, 0f - Config.HeadlookClamp.y, Config.HeadlookClamp.y), Mathf.Clamp(headlookEuler.y, 0f - Config.HeadlookClamp.x, Config.HeadlookClamp.x), headlookEuler.z);
			Quaternion finalRotation = aimDirection * Quaternion.Euler(clampedHeadlook);
			ClampedLookDirectionEuler = finalRotation.eulerAngles;
			mouseDirection = Quaternion.Euler(ClampedLookDirectionEuler) * Vector3.forward;
			if (!uLink.Network.isServer)
			{
				RotationToAimDirectionCache = aimDirection;
				AimRotationEulerCache = RotationToAimDirectionCache.eulerAngles;
				RootRotationXCache = Quaternion.AngleAxis(AimRotationEulerCache.y, Vector3.up);
			}
		}
		else
		{
			// On the tick headlook is released, the view snaps back to the stored aim before the
			// aim is rebuilt from it.
			if (State.IsHeadLook)
			{
				mouseDirection = aimDirection * Vector3.forward;
			}
			aimDirection = Quaternion.LookRotation(mouseDirection);
			RotationToAimDirectionCache = aimDirection;
			AimRotationEulerCache = RotationToAimDirectionCache.eulerAngles;
			RootRotationXCache = Quaternion.AngleAxis(AimRotationEulerCache.y, Vector3.up);
			ClampedLookDirectionEuler = AimRotationEulerCache;
		}
		// Stored for the next call so that the release of headlook can be detected.
		State.IsHeadLook = InputControls.Headlook;
	}

	/// <summary>
	/// The crouch spring runs only in unrestricted seats; other seats force standing. All of the
	/// exit and input handling below is server only.
	/// </summary>
	private void SimulateVehicle(float time)
	{
		RunMouseLogic(time);
		if (InsideVehicle.GetRotationLockLevel() == EVehicleRotationLockLevel.Unrestricted)
		{
			Config.CrouchHeightSpring.RK4Spring(_state.IsCrouching ? 0 : 1, ref _state.CrouchHeight, ref _state.CrouchVelocity, time);
		}
		else
		{
			_state.CrouchHeight = 1f;
			_state.IsCrouching = false;
		}
		if (!uLink.Network.isServer)
		{
			return;
		}
		Vector3 exitPosition;
		// When the owner has disconnected, the character leaves the vehicle if possible. Otherwise
		// -1000 goes to the Damage fluid effect with fall-damage source data.
		if (!networkView.owner.isConnected)
		{
			if (InsideVehicle.CanExit(out exitPosition, true) && InsideVehicle.ExitAvailable())
			{
				InitiateExitVehicle(exitPosition);
				return;
			}
			new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage, EEntityEffectFluidModifierType.AddValuePure, -1000f, 0f, false, true, true, float.MinValue, float.MaxValue).OverrideSourceData(EntityEffectSourceData.FallDamage).Apply(RefCache.Stats, EHitboxItem.None, 1f);
		}
		else if (InputControls.Use && InsideVehicle.ExitAvailable())
		{
			if (InsideVehicle.CanExit(out exitPosition, false))
			{
				InitiateExitVehicle(exitPosition);
			}
			else if (!_cantExitFlag)
			{
				_cantExitFlag = true;
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Can't Exit Vehicle", networkView.owner);
			}
		}
		else
		{
			// With no exit request, input is forwarded to the vehicle and the alert flag is
			// rearmed.
			InsideVehicle.SendInput(ref InputControls);
			_cantExitFlag = false;
		}
	}

	/// <summary>
	/// Marks the vehicle as exiting, then tells every peer through RPC with the vehicle's view id,
	/// its velocity and the exit position.
	/// </summary>
	public void InitiateExitVehicle(Vector3 exitPosition)
	{
		InsideVehicle.BeginExit();
		RPC("ExitVehicle", uLink.RPCMode.All, InsideVehicle.networkView.viewID, InsideVehicle.GetVelocity(), exitPosition);
	}

	private void UpdateStuck()
	{
		Vector3 position = _state.LastSimulationPosition;
		// A squared distance of 0.001 is about 0.03 units of movement per tick.
		if ((_lastPosition - position).sqrMagnitude > 0.001)
		{
			_lastMovement = Time.time;
		}
		_lastPosition = position;
	}

	private void UpdateVelocity(float time, Quaternion xRotationToAim)
	{
		InputControls inputControls = InputControls;
		// Keys give a vector such as (1,0,1) for Forward plus StrafeRight; opposite keys cancel to
		// 0.
		_movingVector = new Vector3(IntFromBool(inputControls.StrafeLeft) * -1 + IntFromBool(inputControls.StrafeRight), 0f, IntFromBool(inputControls.Backward) * -1 + IntFromBool(inputControls.Forward));
		float speedOffset = GetSpeedOffset();
		if (_state.IsSprinting)
		{
			// Sprinting cuts strafe before normalising: (1,0,1) becomes (1/3,0,1), so the
			// direction leans toward forward.
			_movingVector.x /= 3f;
		}
		if (_state.IsGrounded)
		{
			// Grounded movement is turned by yaw, then tilted onto the ground normal so it runs
			// along slopes.
			_movingVector = Quaternion.FromToRotation(Vector3.up, _state.GroundNormal) * (xRotationToAim * _movingVector.normalized);
		}
		else if ((Object)Ladder != (Object)null)
		{
			// Off the ground on a ladder the full aim rotation is used, so looking up or down
			// tilts the movement.
			_movingVector = RotationToAimDirectionCache * _movingVector.normalized;
		}
		else
		{
			_movingVector = xRotationToAim * _movingVector.normalized;
		}
		// The ladder rate applies only when grounded on a ladder; any airborne tick uses AirAccel.
		float accel = (!_state.IsGrounded) ? Config.AirAccel : (((Object)Ladder != (Object)null) ? Config.LadderAccel : Config.GroundAccel);
		_currentVelocity = Accelerate(_movingVector, RunSpeed * speedOffset, _currentVelocity, accel, time);
		// TicksSinceJump above 2 gives a ladder jump a few ticks before the ladder pulls again.
		// Speed along the ladder normal is turned into vertical speed: -2 loses 70% of that
		// component and gains +2 upward. +3 past TargetWallOffset loses all of it and gains -3,
		// halved to -1.5 above the platform height.
		if ((Object)Ladder != (Object)null && _state.TicksSinceJump > 2)
		{
			float normalSpeed = Vector3.Dot(_currentVelocity, Ladder.TransformedNormal);
			if (!_state.IsGrounded || normalSpeed < 0f)
			{
				Vector3 normalVelocity = Ladder.TransformedNormal * normalSpeed;
				Vector3 ladderSpacePosition = Ladder.WorldToLadderSpaceMatrix.MultiplyPoint3x4(_state.LastSimulationPosition);
				if (normalSpeed > 0f && ladderSpacePosition.z >= Ladder.TargetWallOffset)
				{
					_currentVelocity -= normalVelocity;
				}
				else if (normalSpeed < 0f)
				{
					normalVelocity *= 0.7f;
					_currentVelocity -= normalVelocity;
				}
				if (_state.LastSimulationPosition.y > Ladder.TransformedPlatformHeight && normalSpeed > 0f)
				{
					normalSpeed /= 2f;
				}
				_currentVelocity += -normalSpeed * Vector3.up;
			}
		}
		else
		{
			// Gravity is skipped while grounded and on the tick of a jump.
			if (_state.IsGrounded || _state.TicksSinceJump <= 0)
			{
				return;
			}
			_currentVelocity += Config.GravityVector * time;
		}
	}

	/// <summary>
	/// Each modifier lowers the multiplier through Min, so the smallest cap wins. Sprinting instead
	/// replaces the result with SprintSpeed. This method also updates IsSprinting, which callers
	/// read after calling it.
	/// </summary>
	private float GetSpeedOffset()
	{
		float speedOffset = 1f;
		bool sighted = IsSighted();
		if ((Object)Ladder != (Object)null)
		{
			speedOffset = Mathf.Min(Config.LadderSpeed, speedOffset);
		}
		else if (PercentInWater > 0.2f)
		{
			speedOffset = Mathf.Min(Config.WaterSpeedModifier, speedOffset);
		}
		else if (!_state.IsGrounded)
		{
			speedOffset = Mathf.Min(Config.AirSpeedModifier, speedOffset);
		}
		if (sighted)
		{
			// Example: with SightedSpeed 0.3, a crouched sighted character is capped at 0.21
			// before the crouch cap is applied.
			speedOffset = (_state.IsCrouching ? Mathf.Min(SightedSpeed * 0.7f, speedOffset) : Mathf.Min(SightedSpeed, speedOffset));
		}
		if (_state.IsCrouching && PercentInWater < 0.2f)
		{
			speedOffset = Mathf.Min(Config.CrouchSpeed, speedOffset);
		}
		if (InputControls.Backward)
		{
			speedOffset = Mathf.Min(Config.BackpedalSpeedMultiplier, speedOffset);
		}
		bool canSprint = RefCache.EquipHandlerSim.CanSprint();
		// Once sprinting, IsSprinting keeps the sprint going without Sprint input until any other
		// condition fails, such as leaving the ground, touching water, aiming or releasing
		// Forward.
		if (PercentInWater <= 0f && (Object)Ladder == (Object)null && _state.IsGrounded && (InputControls.SprintTrigger || _state.IsSprinting || (canSprint && InputControls.Sprint)) && InputControls.Forward && !sighted && !_state.IsCrouching && !InputControls.Backward && canSprint)
		{
			speedOffset = Config.SprintSpeed;
			_state.IsSprinting = true;
		}
		else
		{
			_state.IsSprinting = false;
		}
		return speedOffset;
	}

	public void DisableControls()
	{
		_canControl = false;
	}

	public void EnableControls()
	{
		_canControl = true;
	}

	public void DisableMovement()
	{
		CanMove = false;
	}

	public bool MotorActive()
	{
		return true;
	}

	public void EnableMovement()
	{
		CanMove = true;
	}

	public Vector3 GetVelocity()
	{
		return _currentVelocity;
	}

	public void ApplyForce(Vector3 force)
	{
		_currentVelocity += force;
		// 2500 is 50 squared, so speed is capped at 50: (60,0,0) becomes (50,0,0).
		if (_currentVelocity.sqrMagnitude > 2500f)
		{
			_currentVelocity = _currentVelocity.normalized * 50f;
		}
	}

	public void IntegrateSprings(float time)
	{
		// The crouch spring targets 0 when crouched and 1 when standing.
		Config.CrouchHeightSpring.RK4Spring(_state.IsCrouching ? 0 : 1, ref _state.CrouchHeight, ref _state.CrouchVelocity, time);
		RunMouseLogic(time);
		// SprintAmount moves by time/0.2 per tick, so it goes from 0 to 1 in 0.2 seconds of
		// sprinting.
		_state.SprintAmount = Mathf.Clamp01(_state.SprintAmount + (float)((!_state.IsSprinting) ? (-1) : 1) * time / 0.2f);
	}

	private void RunMouseLogic(float time)
	{
		// Falls back to the proxy handler when no simulation handler is cached.
		EquippedHandlerBase equippedHandler = ((Object)RefCache.EquipHandlerSim != (Object)null) ? (EquippedHandlerBase)RefCache.EquipHandlerSim : (EquippedHandlerBase)RefCache.EquipHandlerProxy;
		// In toggle mode each SecondaryTrigger flips sighting; otherwise sighting follows
		// Secondary being held.
		if ((Object)RefCache.PlayerOptions != (Object)null && RefCache.PlayerOptions.CurrentConfig.ToggleSights)
		{
			if (InputControls.SecondaryTrigger)
			{
				_state.SightedState = !_state.SightedState;
			}
		}
		else
		{
			_state.SightedState = InputControls.Secondary;
		}
		// Sighting is cleared when the weapon cannot aim; in toggle mode this also clears the
		// toggle.
		_state.SightedState = _state.SightedState && HasSightedWeapon && equippedHandler.CanIronsight();
		Config.SightedSpring.RK4Spring(_state.SightedState ? 1 : 0, ref _state.SightedAmount, ref _state.SightedVelocity, time);
	}

	/// <summary>
	/// Receives the fall impact from Simulate. Damage is taken from FallImpactCurve, is skipped
	/// above 30% submersion and is applied only on the server. The broken leg effect follows when
	/// AddValue returns below 0.5.
	/// </summary>
	private void ApplyFallDamage(float clippedCrouchVelocity)
	{
		if (!(PercentInWater > 0.3f))
		{
			float damage = Config.FallImpactCurve.Evaluate(clippedCrouchVelocity);
			if (damage > 0f && uLink.Network.isServer)
			{
				IEntityFluidEffect fluidEffect = RefCache.Stats.GetFluidEffect(FallDamageEffectKey);
				if (fluidEffect != null && fluidEffect.AddValue(0f - damage, EntityEffectSourceData.FallDamage, true, true) < 0.5f)
				{
					RefCache.Stats.AddBinaryEffect(BrokenLegEffect, 20f, float.MaxValue);
				}
			}
		}
	}

	/// <summary>
	/// Counts ticks since the last jump, capped at 255. With CrouchToggle, a Crouch press can only
	/// set crouching. Standing up comes from Jump, or from Crouch while already crouched, and only
	/// if there is room.
	/// </summary>
	private void UpdateVertical(bool allowJump)
	{
		if (_state.TicksSinceJump < 255)
		{
			_state.TicksSinceJump++;
		}
		_jumpPenaltyTicks = Mathf.Max(0, _jumpPenaltyTicks - 1);
		bool isCrouching = _state.IsCrouching;
		if (InputControls.Crouch)
		{
			if (Config.CrouchToggle)
			{
				_state.IsCrouching |= InputControls.Crouch;
			}
			else
			{
				_state.IsCrouching = InputControls.Crouch;
			}
		}
		// A jump press while crouched stands up instead of jumping.
		if ((InputControls.Jump || (InputControls.Crouch && isCrouching)) && _state.IsCrouching)
		{
			if (_controller.CanStandUp(Config.StandingCharacterControllerHeight))
			{
				_state.IsCrouching = false;
			}
		}
		else
		{
			if (!allowJump)
			{
				return;
			}
			if (InputControls.Jump && (_state.IsGrounded || Time.time - _lastMovement > 5f) && _jumpPenaltyTicks == 0)
			{
				// Small vertical speeds are clamped to 0..4 before the impulse: -3 becomes 0 and
				// 4.5 becomes 4, while 6 or -7 is kept.
				float verticalSpeed = _currentVelocity.y;
				if (Mathf.Abs(verticalSpeed) < 5f)
				{
					verticalSpeed = Mathf.Clamp(verticalSpeed, 0f, 4f);
				}
				_currentVelocity.y = verticalSpeed;
				_currentVelocity += Config.JumpImpulseVector;
				_state.IsGrounded = false;
				_state.TicksSinceJump = 0;
				if (OnJump != null)
				{
					OnJump();
				}
			}
			else if (InputControls.Jump && (Object)Ladder != (Object)null)
			{
				_currentVelocity += Ladder.TransformedNormal * 2f;
				_state.TicksSinceJump = 0;
				if (OnJump != null)
				{
					OnJump();
				}
			}
			else if (InputControls.Jump && _jumpPenaltyTicks == 0)
			{
				_jumpPenaltyTicks = Config.MinTicksBetweenJumps;
			}
		}
	}

	/// <summary>
	/// Water jumps ignore both the penalty and the stuck timer. Off the ground the water jump force
	/// scales by what is above water, so 75% submerged gives a quarter of the force.
	/// </summary>
	private void UpdateVerticalWater()
	{
		if (_state.TicksSinceJump < 255)
		{
			_state.TicksSinceJump++;
		}
		bool isCrouching = _state.IsCrouching;
		if (InputControls.Crouch)
		{
			if (Config.CrouchToggle)
			{
				_state.IsCrouching |= InputControls.Crouch;
			}
			else
			{
				_state.IsCrouching = InputControls.Crouch;
			}
		}
		if ((InputControls.Jump || (InputControls.Crouch && isCrouching)) && _state.IsCrouching)
		{
			if (_controller.CanStandUp(Config.StandingCharacterControllerHeight))
			{
				_state.IsCrouching = false;
			}
		}
		else if (InputControls.Jump)
		{
			_currentVelocity += ((!IsGrounded) ? (Config.WaterJumpForceVector * (1f - PercentInWater)) : Config.JumpImpulseVector);
			_state.IsGrounded = false;
			_state.TicksSinceJump = 0;
			if (OnJump != null)
			{
				OnJump();
			}
		}
	}

	/// <summary>
	/// Friction uses the full 3D speed: drop equals max(speed, StopSpeed) times friction times
	/// time, and velocity is scaled by (speed - drop)/speed. Example: speed 4, StopSpeed 1,
	/// friction 2 and time 0.02 give a drop of 0.16 and a scale of 0.96. Below 0.1 only the
	/// horizontal parts are zeroed.
	/// </summary>
	private void ApplyWaterFriction(float time)
	{
		float magnitude = _currentVelocity.magnitude;
		if (magnitude < 0.1f)
		{
			_currentVelocity.x = 0f;
			_currentVelocity.z = 0f;
		}
		else
		{
			float drop = 0f;
			drop = (((Object)Ladder != (Object)null && _state.TicksSinceJump > 2) ? (drop + ((!(magnitude < Config.StopSpeed)) ? magnitude : Config.StopSpeed) * Config.LadderFriction * time) : (drop + ((!(magnitude < Config.StopSpeed)) ? magnitude : Config.StopSpeed) * Config.WaterFriction * time));
			float newSpeed = magnitude - drop;
			if (newSpeed < 0f)
			{
				newSpeed = 0f;
			}
			newSpeed /= magnitude;
			_currentVelocity *= newSpeed;
		}
	}

	private void UpdateWaterVelocity(float time, Quaternion xRotationToAim)
	{
		InputControls inputControls = InputControls;
		_movingVector = new Vector3(IntFromBool(inputControls.StrafeLeft) * -1 + IntFromBool(inputControls.StrafeRight), 0f, IntFromBool(inputControls.Backward) * -1 + IntFromBool(inputControls.Forward));
		float speedOffset = GetSpeedOffset();
		if (_state.IsSprinting)
		{
			_movingVector.x /= 3f;
		}
		// Deep in water or on a ladder, movement follows the full aim, so swimming goes where the
		// character looks.
		if ((Object)Ladder != (Object)null || PercentInWater > 0.5f)
		{
			_movingVector = RotationToAimDirectionCache * _movingVector.normalized;
		}
		else
		{
			_movingVector = xRotationToAim * _movingVector.normalized;
		}
		float accel = ((Object)Ladder != (Object)null) ? Config.LadderAccel : Config.WaterAccel;
		_currentVelocity = Accelerate(_movingVector, RunSpeed * speedOffset, _currentVelocity, accel, time);
		if ((Object)Ladder != (Object)null && _state.TicksSinceJump > 2)
		{
			float normalSpeed = Vector3.Dot(_currentVelocity, Ladder.TransformedNormal);
			if (!_state.IsGrounded || normalSpeed < 0f)
			{
				Vector3 normalVelocity = Ladder.TransformedNormal * normalSpeed;
				Vector3 ladderSpacePosition = Ladder.WorldToLadderSpaceMatrix.MultiplyPoint3x4(_state.LastSimulationPosition);
				if (normalSpeed > 0f && ladderSpacePosition.z >= Ladder.TargetWallOffset)
				{
					_currentVelocity -= normalVelocity;
				}
				else if (normalSpeed < 0f)
				{
					normalVelocity *= 0.7f;
					_currentVelocity -= normalVelocity;
				}
				if (_state.LastSimulationPosition.y > Ladder.TransformedPlatformHeight && normalSpeed > 0f)
				{
					normalSpeed /= 2f;
				}
				_currentVelocity += -normalSpeed * Vector3.up;
			}
		}
		else
		{
			// Submersion is raised by 11%, so 0.9 counts as almost fully submerged. At 0.5 it
			// becomes 0.555, giving 44.5% gravity and 55.5% buoyancy.
			float submersion = Mathf.Clamp01(PercentInWater + PercentInWater * 0.11f);
			_currentVelocity += Config.GravityVector * time * (1f - submersion);
			_currentVelocity += Config.BouyancyVector * time * submersion;
		}
	}

	private void VerifyControllerHeight()
	{
		float targetHeight = ((!_state.IsCrouching) ? Config.StandingCharacterControllerHeight : Config.CrouchingCharacterControllerHeight);
		// Mathf.Approximately keeps SetHeight from being called every tick when the height already
		// matches.
		if (!Mathf.Approximately(_controller.CurrentHeight, targetHeight))
		{
			_controller.SetHeight(targetHeight);
		}
	}

	private void ResetCollideFlags()
	{
		_state.GroundNormal = Vector3.zero;
		_state.IsGrounded = false;
	}

	public bool IsSighted()
	{
		return _state.SightedState;
	}

	/// <summary>
	/// Skipped while airborne and off a ladder. When grounded off a ladder, vertical speed is left
	/// out of the magnitude. Ladder friction needs TicksSinceJump above 2, and an airborne
	/// character on a ladder in the first ticks after a jump gets no drop.
	/// </summary>
	private void ApplyFriction(float time)
	{
		if (!_state.IsGrounded && (Object)Ladder == (Object)null)
		{
			return;
		}
		Vector3 currentVelocity = _currentVelocity;
		if (_state.IsGrounded && (Object)Ladder == (Object)null)
		{
			currentVelocity.y = 0f;
		}
		float magnitude = currentVelocity.magnitude;
		if (magnitude < 0.1f)
		{
			_currentVelocity.x = 0f;
			_currentVelocity.z = 0f;
		}
		else
		{
			float drop = 0f;
			// When not crouched, ground friction scales by (2 - CrouchHeight): a full stand at 1
			// gives x1, and 0.5 partway up gives x1.5.
			drop = (((Object)Ladder != (Object)null && _state.TicksSinceJump > 2) ? (drop + ((!(magnitude < Config.StopSpeed)) ? magnitude : Config.StopSpeed) * Config.LadderFriction * time) : (_state.IsGrounded ? (drop + ((!(magnitude < Config.StopSpeed)) ? magnitude : Config.StopSpeed) * Config.GroundFriction * time * ((!_state.IsCrouching) ? (2f - _state.CrouchHeight) : 1f)) : drop));
			float newSpeed = magnitude - drop;
			if (newSpeed < 0f)
			{
				newSpeed = 0f;
			}
			newSpeed /= magnitude;
			_currentVelocity *= newSpeed;
		}
	}

	/// <summary>
	/// Adds speed only along targetDirection, up to targetSpeed. Example: target 5, current 3 along
	/// it, accel 10 and time 0.02 allow 1, which is under the 2 missing, so 1 is added. Speed in
	/// other directions is left alone.
	/// </summary>
	public Vector3 Accelerate(Vector3 targetDirection, float targetSpeed, Vector3 currentVelocity, float accel, float time)
	{
		float currentSpeed = Vector3.Dot(currentVelocity, targetDirection);
		float addSpeed = targetSpeed - currentSpeed;
		if (addSpeed <= 0f)
		{
			return currentVelocity;
		}
		float accelSpeed = accel * time * targetSpeed;
		if (accelSpeed > addSpeed)
		{
			accelSpeed = addSpeed;
		}
		return currentVelocity + accelSpeed * targetDirection;
	}

	public void Set_currentVelocity(Vector3 newVelocity)
	{
		_currentVelocity = newVelocity;
	}

	/// <summary>
	/// Ignored while LockPerspective(true) is in effect; only the owning client updates the
	/// animation flag.
	/// </summary>
	public void ChangePerspective(EPerspective perspective)
	{
		if (!_lockPerspective)
		{
			if (uLink.Network.isClient && networkView.isMine)
			{
				RefCache.RenderManager.AnimationInputs.SetFirstPerson(perspective == EPerspective.FirstPerson);
			}
			_state.Perspective = perspective;
		}
	}

	private int IntFromBool(bool val)
	{
		return val ? 1 : 0;
	}

	public void LockPerspective(bool locked)
	{
		_lockPerspective = locked;
	}

	internal void MotorRotationChangedFix()
	{
		if ((Object)_controller != (Object)null)
		{
			_controller.EmptyMove();
		}
	}

	public bool CanStandUp()
	{
		return _controller.CanStandUp(Config.StandingCharacterControllerHeight);
	}

	/// <summary>
	/// Returns -99999 when no colliders are registered; CalcInWaterPercent only calls this with at
	/// least one.
	/// </summary>
	public float GetWaterMaxHeight()
	{
		HashSet<WaterCollider>.Enumerator enumerator = InsideWaterColliders.GetEnumerator();
		float maxHeight = -99999f;
		while (enumerator.MoveNext())
		{
			maxHeight = Mathf.Max(maxHeight, enumerator.Current.GetWorldSpaceSurfaceHeight());
		}
		return maxHeight;
	}

	/// <summary>
	/// The set ignores duplicates, so entering the same collider twice counts once and one removal
	/// clears it.
	/// </summary>
	public void AddWaterCollider(WaterCollider newCollider)
	{
		InsideWaterColliders.Add(newCollider);
	}

	public void RemoveWaterCollider(WaterCollider newCollider)
	{
		InsideWaterColliders.Remove(newCollider);
	}

	public GameObject GetGameObject()
	{
		return base.gameObject;
	}
}
