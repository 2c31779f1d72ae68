/*
 * Simulates a two-wheeled vehicle on top of the grounded powered base. Each FixedUpdate reads the
 * driver's input and applies air pitch and roll stabilization, a PD-driven roll balance that leans
 * into steering and drift, and an optional wheelie torque. Passenger events put the bottom-out
 * colliders' physic material on and take it off, and cancel a running get-up routine.
 * ReturnToUpright starts a coroutine that holds the bike under heavy drag while torquing it back
 * upright. Awake dereferences the cast config straight away, so VehicleConfig must be a
 * VehicleMotorbikeConfiguration.
 */
using System;
using System.Collections;
using UnityEngine;

public class VehicleMotorbike : VehicleGroundedPoweredBase
{
	public CustomWheelCollider WheelFront;

	public int WheelFrontSlotIndex;

	public CustomWheelCollider WheelRear;

	public int WheelRearSlotIndex;

	public Collider[] BottomOutColliders;

	/// <summary>
	/// Taken from the first bottom-out collider in Awake. It is applied to all of them while
	/// someone is aboard and cleared otherwise.
	/// </summary>
	private PhysicMaterial _bottomOutMaterial;

	private bool _gettingUp;

	private Coroutine _balanceRoutine;

	private PDController _getUpController;

	private PDController _balanceController;

	/// <summary>
	/// Roll target in degrees that moves toward the computed lean at MaxBalanceSpeed per second.
	/// </summary>
	private float _targetBalance;

	private PDController _monoControl;

	/// <summary>
	/// Ramps between 0 and 1 at one unit per second and scales the wheelie torque.
	/// </summary>
	private float _monoWeight;

	/// <summary>
	/// Time.time when the wheelie first came within 15 degrees of its target pitch; 0 means not
	/// yet.
	/// </summary>
	private float _monoTime;

	private PDController _airPitchStabilizer;

	private PDController _airRollStabilizer;

	private VehicleMotorbikeConfiguration _bikeConfig;

	/// <summary>
	/// Pitch is negative with the nose up, so these mean 40 and 90 degrees nose-up.
	/// </summary>
	private const float MONO_TARGET_PITCH = -40f;

	private const float MONO_PITCH_DANGER = -90f;

	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		// Starts with no material on the bottom-out colliders; OnEnter restores it.
		for (int i = 0; i < BottomOutColliders.Length; i++)
		{
			BottomOutColliders[i].sharedMaterial = null;
		}
		_rigidbody.maxAngularVelocity = 10f;
	}

	protected override void Awake()
	{
		base.Awake();
		_bikeConfig = VehicleConfig as VehicleMotorbikeConfiguration;
		if (_bikeConfig == null)
		{
			Debug.LogErrorFormat(this, "Motorbikes need to have a VehicleMotorbikeConfiguration set as their VehicleConfig");
		}
		_balanceController = new PDController(_bikeConfig.BalanceStrength, _bikeConfig.BalanceDamping);
		_getUpController = new PDController(_bikeConfig.BalanceStrength, _bikeConfig.BalanceDamping);
		_monoControl = new PDController(_bikeConfig.MonoControlStrength, _bikeConfig.MonoControlDamping);
		for (int i = 0; i < _passengers.Length; i++)
		{
			_passengers[i].OnEnter += OnEnter;
			_passengers[i].PostOnEnter += PostOnEnter;
			_passengers[i].OnExit += OnExit;
		}
		if (BottomOutColliders != null && BottomOutColliders.Length > 0)
		{
			_bottomOutMaterial = BottomOutColliders[0].sharedMaterial;
		}
		_airPitchStabilizer = new PDController(_bikeConfig.AirPitchStabilizerStrength, _bikeConfig.AirPitchStabilizerDamping);
		_airRollStabilizer = new PDController(_bikeConfig.AirRollStabilizerStrength, _bikeConfig.AirRollStabilizerDamping);
		WheelFront.CalculateAndSetForceApplicationPoint(_centerOfMass.y, base.transform);
		WheelRear.CalculateAndSetForceApplicationPoint(_centerOfMass.y, base.transform);
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		if (_crashing || _isSleeping || !_powered)
		{
			return;
		}
		UpdateAirStabilizer();
		InputControls currentInput = DriverSeat.CurrentInput;
		// Left alone gives -1, right alone gives 1, and both or neither give 0. Forward outranks
		// backward for throttle.
		int steer = ((!currentInput.StrafeLeft || currentInput.StrafeRight) ? ((!currentInput.StrafeRight || currentInput.StrafeLeft) ? 0 : 1) : (-1));
		float throttle = ((!currentInput.Forward) ? ((!currentInput.Backward) ? 0f : (-1f)) : 1f);
		UpdateRollBalance(steer);
		if (currentInput.Secondary)
		{
			UpdateMonoControl(throttle);
		}
		else
		{
			// Releasing the wheelie key decays its weight over about a second and resets its
			// timer.
			_monoWeight = Mathf.MoveTowards(_monoWeight, 0f, Time.fixedDeltaTime);
			_monoTime = 0f;
		}
		// With exactly one wheel grounded, yaw spin is cut to 45% on every physics step.
		if ((WheelFront.Output.IsGrounded || WheelRear.Output.IsGrounded) && (!WheelFront.Output.IsGrounded || !WheelRear.Output.IsGrounded))
		{
			Vector3 localAngularVelocity = base.transform.InverseTransformVector(_rigidbody.angularVelocity);
			localAngularVelocity.y *= 0.45f;
			_rigidbody.angularVelocity = base.transform.TransformVector(localAngularVelocity);
		}
	}

	private void UpdateAirStabilizer()
	{
		Vector3 flatForward = (Vector3.ProjectOnPlane(base.transform.forward, Vector3.up)).normalized;
		// Signed pitch against the horizontal, positive with the nose up; roll is signed by which
		// side is raised.
		float pitchAngle = Vector3.Angle(base.transform.forward, flatForward) * Mathf.Sign(Vector3.Dot(base.transform.forward, Vector3.up));
		Vector3 rollUp = (Vector3.ProjectOnPlane(base.transform.up, flatForward)).normalized;
		float rollAngle = Vector3.Angle(rollUp, Vector3.up) * Mathf.Sign(0f - Vector3.Dot(base.transform.right, Vector3.up));
		// Upright is 0 on the side or inverted, so no stabilizing torque is applied then. The (1 -
		// _groundedWeight) factor fades it out as the wheels touch down.
		float upright = Mathf.Clamp01(Vector3.Dot(base.transform.up, Vector3.up));
		float rollTorque = _airRollStabilizer.Update(0f, rollAngle, Time.fixedDeltaTime);
		rollTorque = rollTorque * upright * (1f - _groundedWeight);
		rollTorque = Mathf.Clamp(rollTorque, -_bikeConfig.AirStabilizerRollMax, _bikeConfig.AirStabilizerRollMax);
		float pitchTorque = _airPitchStabilizer.Update(0f - _bikeConfig.AirPitchNeutralOffset, pitchAngle, Time.fixedDeltaTime);
		pitchTorque = pitchTorque * upright * (1f - _groundedWeight);
		pitchTorque = Mathf.Clamp(pitchTorque, -_bikeConfig.AirStabilizerPitchMax, _bikeConfig.AirStabilizerPitchMax);
		// Both torques are negated and applied as acceleration about the bike's own forward and
		// right axes.
		_rigidbody.AddTorque(base.transform.forward * (0f - rollTorque) + base.transform.right * (0f - pitchTorque), ForceMode.Acceleration);
	}

	private void UpdateMonoControl(float throttleInput)
	{
		if (throttleInput > 0f)
		{
			_monoWeight = Mathf.MoveTowards(_monoWeight, 1f, 1f * Time.fixedDeltaTime);
		}
		else
		{
			_monoWeight = Mathf.MoveTowards(_monoWeight, 0f, 1f * Time.fixedDeltaTime);
			_monoTime = 0f;
			return;
		}
		Vector3 flatForward = Vector3.ProjectOnPlane(base.transform.forward, GetNormal());
		float pitch = Vector3.Angle(flatForward, base.transform.forward) * Mathf.Sign(0f - Vector3.Dot(base.transform.forward, Vector3.up));
		float pitchError = Mathf.Abs(MONO_TARGET_PITCH - pitch);
		// The first approach to within 15 degrees of -40 starts the timer.
		if (pitchError < 15f && Mathf.Approximately(0f, _monoTime))
		{
			_monoTime = Time.time;
		}
		bool monoStarted = !Mathf.Approximately(0f, _monoTime);
		// From then on the target leans back from -40 toward -90 over 4 seconds; 2 s in gives -65,
		// and Lerp holds -90 after 4 s.
		float targetPitch = Mathf.Lerp(MONO_TARGET_PITCH, MONO_PITCH_DANGER, monoStarted ? ((Time.time - _monoTime) / 4f) : 0f);
		float monoTorque = _monoControl.Update(targetPitch, pitch, Time.fixedDeltaTime);
		// Torque is applied only on the ground, and once the timer has started only torque of zero
		// or below gets through.
		if (IsGrounded() && (!monoStarted || !(monoTorque > 0f)))
		{
			_rigidbody.AddTorque(base.transform.right * monoTorque * _groundedWeight * throttleInput * _monoWeight, ForceMode.Acceleration);
		}
	}

	private void UpdateRollBalance(float steerInput)
	{
		Vector3 camberUp = Vector3.ProjectOnPlane(GetNormal(), base.transform.forward);
		camberUp.Normalize();
		float leanSign = Vector3.Dot(Vector3.up, base.transform.right);
		leanSign = Mathf.Sign(leanSign);
		// LookRotation of the forward vector keeps world up, so it differs from the real rotation
		// only by roll. The angle between them is therefore the roll in degrees.
		Quaternion forwardRotation = Quaternion.LookRotation(base.transform.forward);
		float currentRoll = Quaternion.Angle(forwardRotation, base.transform.rotation) * leanSign;
		float targetRoll = GetTargetRoll(camberUp, leanSign, steerInput);
		// Below MinMovingSpeed the target blends toward RestAngle using squared speeds. With 2.5,
		// a speed of 1.25 gives t = (1.5625 - 6.25) / (0 - 6.25) = 0.75.
		if (GetVelocity().sqrMagnitude <= _bikeConfig.MinMovingSpeed * _bikeConfig.MinMovingSpeed)
		{
			targetRoll = Mathf.Lerp(targetRoll, _bikeConfig.RestAngle, Mathf.InverseLerp(_bikeConfig.MinMovingSpeed * _bikeConfig.MinMovingSpeed, 0f, GetVelocity().sqrMagnitude));
		}
		_targetBalance = Mathf.MoveTowards(_targetBalance, targetRoll, _bikeConfig.MaxBalanceSpeed * Time.fixedDeltaTime);
		// Clamped to twice MaxAdditiveLean, which is ±50 degrees with the defaults.
		_targetBalance = Mathf.Clamp(_targetBalance, (0f - _bikeConfig.MaxAdditiveLean) * 2f, _bikeConfig.MaxAdditiveLean * 2f);
		// _groundedWeight multiplies here and again when the torque is applied, so the torque
		// scales with its square. Nothing is applied while the bike is empty.
		float balanceTorque = _balanceController.Update(_targetBalance, currentRoll, Time.fixedDeltaTime) * _groundedWeight;
		if (_groundedWeight > 0f && !IsEmpty())
		{
			float upright = Mathf.Clamp01(Vector3.Dot(base.transform.up, Vector3.up));
			_rigidbody.AddRelativeTorque(Vector3.forward * balanceTorque * _groundedWeight * upright, ForceMode.Acceleration);
		}
	}

	private float GetTargetRoll(Vector3 camberUp, float leanSign, float steerInput)
	{
		float balanceRate = _bikeConfig.BalanceRate.Evaluate(GetNormalizedSpeed());
		float lateralSlip = GetLateralSlip();
		float totalSlip = Mathf.Abs(lateralSlip) + Mathf.Abs(GetLongnitudinalSlip());
		// Signed share of the slip that is sideways; lateral -0.3 and longitudinal 0.1 give -0.75,
		// and no slip gives 0.
		float lateralSlipShare = ((!Mathf.Approximately(0f, totalSlip)) ? (Mathf.Sign(lateralSlip) * (Mathf.Abs(lateralSlip) / totalSlip)) : 0f);
		float driftLean = lateralSlipShare * _bikeConfig.DriftCurve.Evaluate(balanceRate) * _bikeConfig.MaxDriftLean;
		float maxLean = Mathf.Max(_bikeConfig.MaxDriftLean, _bikeConfig.MaxAdditiveLean);
		float camberAngle = Vector3.Angle(camberUp, Vector3.up);
		// Zero steer never equals ±1, so it always takes this branch. Only steer equal to
		// -leanSign reaches the lower path, where ground camber is added to the lean.
		if (!Mathf.Approximately(0f - leanSign, steerInput))
		{
			// On camber up to 15 degrees the steer lean and drift lean add together. On steeper
			// ground only a tenth of the steer lean is used, with no drift.
			if (camberAngle <= 15f)
			{
				float steerLean = (0f - steerInput) * _bikeConfig.MaxAdditiveLean * balanceRate;
				return Mathf.Clamp(steerLean + driftLean, 0f - maxLean, maxLean);
			}
			return (0f - steerInput) * (_bikeConfig.MaxAdditiveLean / 10f) * balanceRate;
		}
		float camberLean = Vector3.Angle(Vector3.up, camberUp) * leanSign;
		float lean = camberLean + (0f - steerInput) * _bikeConfig.MaxAdditiveLean * balanceRate;
		return Mathf.Clamp(lean + driftLean, 0f - maxLean, maxLean);
	}

	private IEnumerator BalanceRoutine(float timer)
	{
		_gettingUp = true;
		float entryTime = Time.time;
		_rigidbody.WakeUp();
		SetSleepState(false);
		_timeAtRest = 0f;
		UnPark();
		// Huge drag holds the bike nearly still while the realign torque turns it; BalanceRealign
		// clears it on success.
		_rigidbody.drag = 9000f;
		// Ends after timer seconds even if the bike is not yet upright.
		while (Time.time - entryTime < timer)
		{
			BalanceRealign();
			yield return null;
		}
		_rigidbody.angularVelocity = Vector3.zero;
		Park();
		_gettingUp = false;
	}

	private void BalanceRealign()
	{
		// World up with its forward component removed, so only roll is measured; the cross
		// product's direction along forward gives the sign.
		Vector3 uprightTarget = Vector3.ProjectOnPlane(Vector3.up, base.transform.forward);
		float rollAngle = Vector3.Angle(base.transform.up, uprightTarget);
		Vector3 rollAxis = Vector3.Cross(base.transform.up, uprightTarget);
		float rollSign = Mathf.Sign(Vector3.Dot(rollAxis, base.transform.forward));
		rollAngle *= rollSign;
		float realignTorque = (0f - _getUpController.Update(0f, rollAngle, Time.fixedDeltaTime));
		// Within 3 degrees the bike is frozen and parked, the routine stops itself, and drag is
		// restored.
		if (Mathf.Abs(rollAngle) < 3f)
		{
			_rigidbody.angularVelocity = Vector3.zero;
			Park();
			StopCoroutine(_balanceRoutine);
			_rigidbody.drag = 0f;
			_gettingUp = false;
		}
		else
		{
			_rigidbody.AddRelativeTorque(Vector3.forward * realignTorque, ForceMode.Acceleration);
		}
	}

	public void ReturnToUpright(float timer)
	{
		// The guard prevents get-up routines from overlapping.
		if (!_gettingUp)
		{
			_balanceRoutine = StartCoroutine(BalanceRoutine(timer));
		}
	}

	private void OnEnter()
	{
		for (int i = 0; i < BottomOutColliders.Length; i++)
		{
			BottomOutColliders[i].sharedMaterial = _bottomOutMaterial;
		}
	}

	private void OnExit()
	{
		for (int i = 0; i < BottomOutColliders.Length; i++)
		{
			BottomOutColliders[i].sharedMaterial = null;
		}
	}

	private void PostOnEnter()
	{
		// Boarding cancels any get-up routine along with its drag.
		_gettingUp = false;
		if (_balanceRoutine != null)
		{
			StopCoroutine(_balanceRoutine);
			_rigidbody.drag = 0f;
		}
		UnPark();
	}

	public override CustomWheelCollider GetWheel(int slotIndex)
	{
		// Front is checked first, so equal slot indexes return the front wheel; unknown slots give
		// null.
		if (slotIndex == WheelFrontSlotIndex)
		{
			return WheelFront;
		}
		if (slotIndex == WheelRearSlotIndex)
		{
			return WheelRear;
		}
		return null;
	}

	public override float GetLateralSlip()
	{
		// Slip, drive grounding and traction all come from the rear wheel.
		return WheelRear.Output.TireSlip.x;
	}

	public override float GetLongnitudinalSlip()
	{
		return WheelRear.Output.TireSlip.z;
	}

	public override float GetRearRPM()
	{
		return (!WheelRear.IsEnabled) ? 0f : WheelRear.Output.RPM;
	}

	public override float GetFrontRPM()
	{
		return (!WheelFront.IsEnabled) ? 0f : WheelFront.Output.RPM;
	}

	protected override bool IsDriveWheelGrounded()
	{
		return WheelRear.Output.IsGrounded;
	}

	protected override CustomWheelCollider[] GetWheels()
	{
		// Builds a new array on each call.
		return new CustomWheelCollider[2] { WheelFront, WheelRear };
	}

	protected override void UpdateSteering(float steerInput, float speed)
	{
		float steerAngle = VehicleConfig.SteeringAngleAtSpeed.Evaluate(speed) * steerInput;
		// Only yaw is set; the other local angles are reset to 0.
		WheelFront.transform.localEulerAngles = new Vector3(0f, steerAngle, 0f);
	}

	protected override float GetMaterialTractionModifier()
	{
		float traction = 0f;
		if (WheelRear.Output.IsGrounded)
		{
			// Traction is zero when the rear wheel is airborne.
			traction += GetTractionModifierForMaterial(WheelRear.Output.SurfaceMaterial);
		}
		return traction;
	}
}
