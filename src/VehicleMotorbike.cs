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

	private PhysicMaterial _bottomOutMaterial;

	private bool _gettingUp;

	private Coroutine _balanceRoutine;

	private PDController _getUpController;

	private PDController _balanceController;

	private float _targetBalance;

	private PDController _monoControl;

	private float _monoWeight;

	private float _monoTime;

	private PDController _airPitchStabilizer;

	private PDController _airRollStabilizer;

	private VehicleMotorbikeConfiguration _bikeConfig;

	private const float MONO_TARGET_PITCH = -40f;

	private const float MONO_PITCH_DANGER = -90f;

	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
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
		int num = ((!currentInput.StrafeLeft || currentInput.StrafeRight) ? ((!currentInput.StrafeRight || currentInput.StrafeLeft) ? 0 : 1) : (-1));
		float num2 = ((!currentInput.Forward) ? ((!currentInput.Backward) ? 0f : (-1f)) : 1f);
		UpdateRollBalance(num);
		if (currentInput.Secondary)
		{
			UpdateMonoControl(num2);
		}
		else
		{
			_monoWeight = Mathf.MoveTowards(_monoWeight, 0f, Time.fixedDeltaTime);
			_monoTime = 0f;
		}
		bool flag = (WheelFront.Output.IsGrounded || WheelRear.Output.IsGrounded) && (!WheelFront.Output.IsGrounded || !WheelRear.Output.IsGrounded);
		if (flag)
		{
			Vector3 vector = base.transform.InverseTransformVector(_rigidbody.angularVelocity);
			vector.y *= 0.45f;
			_rigidbody.angularVelocity = base.transform.TransformVector(vector);
		}
	}

	private void UpdateAirStabilizer()
	{
		Vector3 vector = (Vector3.ProjectOnPlane(base.transform.forward, Vector3.up)).normalized;
		float value = Vector3.Angle(base.transform.forward, vector) * Mathf.Sign(Vector3.Dot(base.transform.forward, Vector3.up));
		Vector3 vector2 = (Vector3.ProjectOnPlane(base.transform.up, vector)).normalized;
		float value2 = Vector3.Angle(vector2, Vector3.up) * Mathf.Sign(0f - Vector3.Dot(base.transform.right, Vector3.up));
		float num = Mathf.Clamp01(Vector3.Dot(base.transform.up, Vector3.up));
		float num2 = _airRollStabilizer.Update(0f, value2, Time.fixedDeltaTime);
		num2 = num2 * num * (1f - _groundedWeight);
		num2 = Mathf.Clamp(num2, -_bikeConfig.AirStabilizerRollMax, _bikeConfig.AirStabilizerRollMax);
		float num3 = _airPitchStabilizer.Update(0f - _bikeConfig.AirPitchNeutralOffset, value, Time.fixedDeltaTime);
		num3 = num3 * num * (1f - _groundedWeight);
		num3 = Mathf.Clamp(num3, -_bikeConfig.AirStabilizerPitchMax, _bikeConfig.AirStabilizerPitchMax);
		Vector3 force = base.transform.forward * (0f - num2) + base.transform.right * (0f - num3);
		_rigidbody.AddTorque(force, ForceMode.Acceleration);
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
		Vector3 vector = Vector3.ProjectOnPlane(base.transform.forward, GetNormal());
		float num = Vector3.Angle(vector, base.transform.forward) * Mathf.Sign(0f - Vector3.Dot(base.transform.forward, Vector3.up));
		float num2 = Mathf.Abs(-40f - num);
		if (num2 < 15f && Mathf.Approximately(0f, _monoTime))
		{
			_monoTime = Time.time;
		}
		bool flag = !Mathf.Approximately(0f, _monoTime);
		float num3 = Mathf.Lerp(-40f, -90f, flag ? ((Time.time - _monoTime) / 4f) : 0f);
		float num4 = _monoControl.Update(num3, num, Time.fixedDeltaTime);
		if (IsGrounded() && (!flag || !(num4 > 0f)))
		{
			_rigidbody.AddTorque(base.transform.right * num4 * _groundedWeight * throttleInput * _monoWeight, ForceMode.Acceleration);
		}
	}

	private void UpdateRollBalance(float steerInput)
	{
		Vector3 vector = Vector3.ProjectOnPlane(GetNormal(), base.transform.forward);
		vector.Normalize();
		float num = Vector3.Dot(Vector3.up, base.transform.right);
		num = Mathf.Sign(num);
		Quaternion quaternion = Quaternion.LookRotation(base.transform.forward);
		float num2 = Quaternion.Angle(quaternion, base.transform.rotation) * num;
		float num3 = GetTargetRoll(vector, num, steerInput);
		if (GetVelocity().sqrMagnitude <= _bikeConfig.MinMovingSpeed * _bikeConfig.MinMovingSpeed)
		{
			num3 = Mathf.Lerp(num3, _bikeConfig.RestAngle, Mathf.InverseLerp(_bikeConfig.MinMovingSpeed * _bikeConfig.MinMovingSpeed, 0f, GetVelocity().sqrMagnitude));
		}
		_targetBalance = Mathf.MoveTowards(_targetBalance, num3, _bikeConfig.MaxBalanceSpeed * Time.fixedDeltaTime);
		_targetBalance = Mathf.Clamp(_targetBalance, (0f - _bikeConfig.MaxAdditiveLean) * 2f, _bikeConfig.MaxAdditiveLean * 2f);
		float num4 = _balanceController.Update(_targetBalance, num2, Time.fixedDeltaTime) * _groundedWeight;
		if (_groundedWeight > 0f && !IsEmpty())
		{
			float t = Mathf.Clamp01(Vector3.Dot(base.transform.up, Vector3.up));
			_rigidbody.AddRelativeTorque(Vector3.forward * num4 * _groundedWeight * t, ForceMode.Acceleration);
		}
	}

	private float GetTargetRoll(Vector3 camberUp, float leanSign, float steerInput)
	{
		float num = _bikeConfig.BalanceRate.Evaluate(GetNormalizedSpeed());
		float lateralSlip = GetLateralSlip();
		float num2 = Mathf.Abs(lateralSlip) + Mathf.Abs(GetLongnitudinalSlip());
		float num3 = ((!Mathf.Approximately(0f, num2)) ? (Mathf.Sign(lateralSlip) * (Mathf.Abs(lateralSlip) / num2)) : 0f);
		float num4 = num3 * _bikeConfig.DriftCurve.Evaluate(num) * _bikeConfig.MaxDriftLean;
		float num5 = Mathf.Max(_bikeConfig.MaxDriftLean, _bikeConfig.MaxAdditiveLean);
		float num6 = Vector3.Angle(camberUp, Vector3.up);
		if (!Mathf.Approximately(0f - leanSign, steerInput))
		{
			if (num6 <= 15f)
			{
				float num7 = (0f - steerInput) * _bikeConfig.MaxAdditiveLean * num;
				float value = Mathf.Clamp(num7 + num4, 0f - num5, num5);
				return value;
			}
			return (0f - steerInput) * (_bikeConfig.MaxAdditiveLean / 10f) * num;
		}
		float num9 = Vector3.Angle(Vector3.up, camberUp) * leanSign;
		float num10 = num9 + (0f - steerInput) * _bikeConfig.MaxAdditiveLean * num;
		float value2 = Mathf.Clamp(num10 + num4, 0f - num5, num5);
		return value2;
	}

	private IEnumerator BalanceRoutine(float timer)
	{
		_gettingUp = true;
		float entryTime = Time.time;
		_rigidbody.WakeUp();
		SetSleepState(false);
		_timeAtRest = 0f;
		UnPark();
		_rigidbody.drag = 9000f;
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
		Vector3 vector = Vector3.ProjectOnPlane(Vector3.up, base.transform.forward);
		float num = Vector3.Angle(base.transform.up, vector);
		Vector3 vector2 = Vector3.Cross(base.transform.up, vector);
		float num2 = Mathf.Sign(Vector3.Dot(vector2, base.transform.forward));
		num *= num2;
		float num3 = (0f - _getUpController.Update(0f, num, Time.fixedDeltaTime));
		if (Mathf.Abs(num) < 3f)
		{
			_rigidbody.angularVelocity = Vector3.zero;
			Park();
			StopCoroutine(_balanceRoutine);
			_rigidbody.drag = 0f;
			_gettingUp = false;
		}
		else
		{
			_rigidbody.AddRelativeTorque(Vector3.forward * num3, ForceMode.Acceleration);
		}
	}

	public void ReturnToUpright(float timer)
	{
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
		return new CustomWheelCollider[2] { WheelFront, WheelRear };
	}

	protected override void UpdateSteering(float steerInput, float speed)
	{
		float num = VehicleConfig.SteeringAngleAtSpeed.Evaluate(speed) * steerInput;
		WheelFront.transform.localEulerAngles = new Vector3(0f, num, 0f);
	}

	protected override float GetMaterialTractionModifier()
	{
		float num = 0f;
		if (WheelRear.Output.IsGrounded)
		{
			num += GetTractionModifierForMaterial(WheelRear.Output.SurfaceMaterial);
		}
		return num;
	}
}
