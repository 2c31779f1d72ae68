/*
 * Runs the server-side physics for a powered wheeled vehicle. Each physics step gathers wheel
 * contacts, blends a grounded state, and applies drive force, air-control torque and steering
 * assist. It then advances a small gearbox model that produces a normalized engine RPM. Fuel burns
 * on a countdown paced by that RPM, and power drops when the engine, gearbox, driver or fuel is
 * missing. A resting vehicle with no throttle is held by two clamp objects until throttle is
 * pressed or a clamp breaks. Power state goes out as a buffered RPC through InvalidateServer,
 * while SendStateUpdate streams input bits and quantized RPMs unreliably.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class VehicleGroundedPoweredBase : VehicleBase, IVehicleGrounded, IVehiclePowered, IWheeledVehicle, IVehicle
{
	private const float PARK_CLAMP_MASS_RATIO = 0.5f;

	private const float MAX_COLLISION_IMPULSE = 15f;

	private const float ANTI_ROLLBAR_RATIO = 1f;

	/// <summary>
	/// Mean ground normal of the grounded wheels, or up when no wheel touches. It is the plane the
	/// drive direction is projected onto and the axis of steer-assist torque.
	/// </summary>
	private Vector3 _averageNormal;

	/// <summary>
	/// Ranges from 0 to 1, moving toward 1 while grounded and toward 0 while airborne at the
	/// configured rates. It blends angular drag and scales air-control torque.
	/// </summary>
	protected float _groundedWeight;

	/// <summary>
	/// Set by the collision callbacks, then read and cleared in FixedUpdate, so a chassis contact
	/// counts as grounded for one step.
	/// </summary>
	private bool _chassisGroundedLastFrame;

	private Vector3 _chassisContactNormal;

	private bool _grounded;

	/// <summary>
	/// Speed in km/h mapped onto 0..1 of VehicleConfig.MaxSpeed.
	/// </summary>
	private float _normalizedSpeed;

	private float _steerAssistMaxTorque;

	private bool _hasEngine;

	private bool _hasGearbox;

	private float _secondsPerFuelConsumption;

	/// <summary>
	/// Fuel countdown. When it drops below zero while powered, ConsumeFuel runs, and a consumed
	/// unit adds _secondsPerFuelConsumption.
	/// </summary>
	private float _nextFuelConsumption;

	private float _maxThrottleTorque;

	private List<GearCache> _gears;

	private int _currentGear;

	/// <summary>
	/// Delay before a pending shift takes effect. While it is zero or more, drive force is
	/// withheld; -1 means no shift is pending.
	/// </summary>
	private float _timeTillGearChange;

	/// <summary>
	/// Minimum spacing between starting two shifts.
	/// </summary>
	private float _nextGearChangeTimeout;

	/// <summary>
	/// Ranges from 0 to 1 and is scaled by 5000 for fuel pacing and networking.
	/// </summary>
	private float _normalizedEngineRPM;

	protected bool _powered;

	protected bool _crashing;

	public VehicleGroundedConfiguration VehicleConfig;

	public ItemGeneratorAsset FuelItem;

	private EntityEffectSourceData _collisionDamageSourceData = new EntityEffectSourceData
	{
		HasLocation = true,
		SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact"
	};

	private CustomWheelCollider[] _wheels;

	/// <summary>
	/// Two clamps, created in Awake and parented under the pool transform rather than the vehicle,
	/// which is why OnDestroy destroys them explicitly.
	/// </summary>
	private ParkClamp[] _parkClamps;

	private bool _isParked;

	public abstract CustomWheelCollider GetWheel(int slotIndex);

	public abstract float GetLateralSlip();

	public abstract float GetLongnitudinalSlip();

	public abstract float GetRearRPM();

	public abstract float GetFrontRPM();

	protected abstract bool IsDriveWheelGrounded();

	protected abstract CustomWheelCollider[] GetWheels();

	protected abstract void UpdateSteering(float steerInput, float speed);

	protected abstract float GetMaterialTractionModifier();

	/// <summary>
	/// Resets pooled state on reuse. UnPark breaks both clamps, and StopCrash restores the
	/// rigidbody overrides only if a crash is active.
	/// </summary>
	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		_nextGearChangeTimeout = -1f;
		_timeTillGearChange = -1f;
		_currentGear = 0;
		_powered = false;
		_isParked = false;
		UnPark();
		StopCrash();
		_nextFuelConsumption = -1f;
		_normalizedEngineRPM = 0f;
	}

	/// <summary>
	/// Hooks enter and exit on every passenger seat and sleeps the wheels when the driver leaves.
	/// It also retries power-up when the inventory changes, and initializes each wheel against this
	/// transform.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		for (int i = 0; i < _passengers.Length; i++)
		{
			_passengers[i].OnEnter += OnEnter;
			_passengers[i].PostOnExit += OnExit;
		}
		DriverSeat.PostOnExit += SleepWheels;
		Transform[] clampTransforms = new Transform[2]
		{
			new GameObject("ParkClampA").transform,
			new GameObject("ParkClampB").transform
		};
		_parkClamps = new ParkClamp[2];
		for (int j = 0; j < clampTransforms.Length; j++)
		{
			Transform clampTransform = clampTransforms[j];
			ParkClamp parkClamp = clampTransform.gameObject.AddComponent<ParkClamp>();
			parkClamp.Init(this);
			clampTransform.parent = Singleton<NetworkObjectPool>.Instance.transform;
			_parkClamps[j] = parkClamp;
		}
		Inventory inventory = GetComponent<Inventory>();
		if (inventory != null)
		{
			inventory.Invalidated += StorageOnInvalidated;
		}
		else
		{
			Debug.LogWarningFormat(this, "{0} couldn't find inventory, could register fuel update to inventory invalidation", new object[1] { base.name });
		}
		_wheels = GetWheels();
		for (int k = 0; k < _wheels.Length; k++)
		{
			_wheels[k].InitializeWheel(base.transform);
		}
	}

	/// <summary>
	/// Fuel is handled before the sleep and power check, so a vehicle can lose power even while the
	/// driving physics is skipped.
	/// </summary>
	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		// The countdown ticks only above 2000 RPM, at RPM/6000 per second. For example, normalized
		// 0.9 gives 4500 RPM, so it ticks 0.75 s per second.
		if (_powered && _normalizedEngineRPM * 5000f > 2000f)
		{
			_nextFuelConsumption -= Time.fixedDeltaTime * Mathf.InverseLerp(0f, 6000f, _normalizedEngineRPM * 5000f);
		}
		if (_powered && _nextFuelConsumption < 0f)
		{
			ConsumeFuel();
		}
		if (IsSleeping() || !_powered)
		{
			return;
		}
		int groundedWheels = 0;
		InputControls currentInput = DriverSeat.CurrentInput;
		for (int i = 0; i < _wheels.Length; i++)
		{
			_wheels[i].Input.IsSleeping = false;
			_wheels[i].CalculateContacts();
			// Wheels flagged for handbrake brake fully while Sprint is held.
			_wheels[i].Input.BrakeAmount = ((_wheels[i].ApplyHandbrake && currentInput.Sprint) ? 1 : 0);
			if (_wheels[i].Output.IsGrounded)
			{
				groundedWheels++;
			}
		}
		bool throttleInput = currentInput.Forward || currentInput.Backward;
		// Parks after more than 0.5 s at rest with no throttle and someone aboard.
		if ((double)_timeAtRest > 0.5 && !throttleInput && !IsEmpty())
		{
			Park();
		}
		else if (_isParked && throttleInput)
		{
			UnPark();
		}
		float speed = GetVelocity().magnitude;
		// Equals 1 below StaticFrictionCutoffStart and falls linearly to 0 at
		// StaticFrictionCutoffEnd.
		float staticTractionWeight = 1f - Mathf.InverseLerp(VehicleConfig.StaticFrictionCutoffStart, VehicleConfig.StaticFrictionCutoffEnd, speed);
		float throttle = ((!currentInput.Forward) ? ((!currentInput.Backward) ? 0f : (-1f)) : 1f);
		// Left gives -1 and right gives +1; pressing both or neither gives 0.
		int steer = ((!currentInput.StrafeLeft || currentInput.StrafeRight) ? ((!currentInput.StrafeRight || currentInput.StrafeLeft) ? 0 : 1) : (-1));
		Vector3 localVelocity = base.transform.InverseTransformVector(GetVelocity());
		// With no wheel grounded the normal stays up; otherwise it starts at zero so the wheel
		// normals below can be summed.
		if (groundedWheels == 0)
		{
			_averageNormal = Vector3.up;
		}
		else
		{
			_averageNormal = Vector3.zero;
		}
		for (int j = 0; j < _wheels.Length; j++)
		{
			CustomWheelCollider customWheelCollider = _wheels[j];
			customWheelCollider.Input.StaticTractionWeight = staticTractionWeight;
			if (customWheelCollider.AxleSibling != null)
			{
				customWheelCollider.Input.AntiRollCompressionAmount = customWheelCollider.AxleSibling.Output.SuspensionCompression * ANTI_ROLLBAR_RATIO;
			}
			customWheelCollider.ApplyForces();
			if (!customWheelCollider.Output.IsGrounded)
			{
				// Airborne wheels spin up at 400 RPM per second in the throttle direction, clamped
				// to ±400.
				customWheelCollider.Output.RPM += throttle * Time.fixedDeltaTime * 400f;
				customWheelCollider.Output.RPM = Mathf.Clamp(customWheelCollider.Output.RPM, -400f, 400f);
			}
			else
			{
				_averageNormal += customWheelCollider.Output.GroundNormal;
			}
		}
		// Inverts steering when throttle opposes the current motion below 2 m/s. For example,
		// rolling forward at 1 m/s while pressing back gives sign +1 against -1, so steer flips.
		if (throttleInput && Mathf.Abs(localVelocity.z) < 2f && !Mathf.Approximately(Mathf.Sign(localVelocity.z), Mathf.Sign(throttle)))
		{
			steer = -steer;
		}
		// The chassis flag is copied and then cleared, so only a collision callback before the
		// next step can set it again.
		bool chassisGroundedLastFrame = _chassisGroundedLastFrame;
		_grounded = ((groundedWheels > 0) ? true : chassisGroundedLastFrame);
		_groundedWeight = Mathf.MoveTowards(_groundedWeight, (!_grounded) ? 0 : 1, (!_grounded) ? (VehicleConfig.GroundedOffSpeed * Time.fixedDeltaTime) : (VehicleConfig.GroundedOnSpeed * Time.fixedDeltaTime));
		_chassisGroundedLastFrame = false;
		if (_grounded)
		{
			// With only the chassis touching, this averages the up vector with the contact normal.
			if (chassisGroundedLastFrame && groundedWheels == 0)
			{
				_averageNormal += _chassisContactNormal;
				_averageNormal /= 2f;
			}
			else
			{
				_averageNormal /= (float)groundedWheels;
			}
		}
		_rigidbody.angularDrag = Mathf.Lerp(VehicleConfig.AirAngularDrag, VehicleConfig.GroundAngularDrag, _groundedWeight);
		// Multiplying by 3.6 converts m/s to km/h. For example, 20 m/s is 72 km/h, which gives
		// 0.72 against a MaxSpeed of 100.
		_normalizedSpeed = Mathf.InverseLerp(0f, VehicleConfig.MaxSpeed, Mathf.Abs(speed) * 3.6f);
		// Drive force needs a grounded drive wheel, throttle, no handbrake (Sprint) and no pending
		// shift.
		if (IsDriveWheelGrounded() && throttleInput && !currentInput.Sprint && _powered && _timeTillGearChange < 0f)
		{
			if (throttle < 0f && localVelocity.z < 0f)
			{
				// Reversing multiplies the normalized speed by 5, so the acceleration curve falls
				// off five times sooner; 0.1 becomes 0.5.
				_normalizedSpeed = Mathf.Clamp01(_normalizedSpeed * 5f);
			}
			// The curve is sampled at 1 - normalizedSpeed, so x=1 on the curve is standstill.
			float driveAcceleration = throttle * _maxThrottleTorque * VehicleConfig.AccelCurve.Evaluate(1f - _normalizedSpeed);
			Vector3 driveDirection = Vector3.ProjectOnPlane(base.transform.forward, _averageNormal).normalized;
			float materialTractionModifier = GetMaterialTractionModifier();
			_rigidbody.AddForceAtPosition(driveAcceleration * driveDirection * materialTractionModifier, base.transform.TransformPoint(VehicleConfig.AccelForcePoint), ForceMode.Acceleration);
		}
		if (_powered && _groundedWeight < 1f && (throttleInput || steer != 0))
		{
			// Throttle pitches, while steer yaws and rolls in opposite senses, all faded out as
			// _groundedWeight reaches 1.
			Vector3 airTorque = new Vector3((0f - throttle) * VehicleConfig.AirTorquePitch, steer * VehicleConfig.AirTorqueYaw, (0f - steer) * VehicleConfig.AirTorqueRoll);
			_rigidbody.AddRelativeTorque(airTorque * (1f - _groundedWeight), ForceMode.Acceleration);
		}
		if (groundedWheels > 0 && steer != 0 && _powered)
		{
			// Assist ramps from 0 at standstill to full at SteeringForcePeak and changes sign when
			// moving backward.
			float steerAssist = Mathf.InverseLerp(0f, VehicleConfig.SteeringForcePeak, speed) * Mathf.Sign(localVelocity.z);
			_rigidbody.AddTorque(_averageNormal * steer * steerAssist * _steerAssistMaxTorque, ForceMode.Acceleration);
		}
		UpdateSteering(steer, speed);
		UpdateGears(_normalizedSpeed, throttle);
	}

	/// <summary>
	/// The first byte packs strafe in bits 0-1, throttle in bits 2-3, sprint in bit 4 and high slip
	/// in bit 5. It is followed by the rear, front and engine RPM bytes.
	/// </summary>
	protected override void SendStateUpdate()
	{
		BitStreamPooled nonBufferedRPCLease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		float slip = Mathf.Abs(GetLateralSlip());
		if (DriverSeat.CurrentInput.Sprint)
		{
			// While the handbrake (Sprint) is held, longitudinal slip also counts toward the slip
			// flag.
			slip += Mathf.Abs(GetLongnitudinalSlip());
		}
		InputControls currentInput = DriverSeat.CurrentInput;
		// Forward gives 1 (even with Backward held), Backward alone gives 2, and neither gives 0.
		int throttleBits = ((!currentInput.Forward) ? (currentInput.Backward ? 2 : 0) : 1);
		int slipBit = ((!(slip > 4f)) ? 0 : 1) << 5;
		int sprintBit = ((!currentInput.Sprint) ? 0 : 1) << 4;
		// Left only gives 0, neither or both gives 1, and right only gives 2.
		int strafeBits = (currentInput.StrafeLeft ? ((!currentInput.StrafeRight) ? 0 : 1) : (currentInput.StrafeRight ? 2 : 1));
		nonBufferedRPCLease.Stream.WriteByte((byte)(strafeBits + throttleBits * 4 + sprintBit + slipBit));
		nonBufferedRPCLease.Stream.WriteByte(QuantizeRPM(GetRearRPM()));
		nonBufferedRPCLease.Stream.WriteByte(QuantizeRPM(GetFrontRPM()));
		nonBufferedRPCLease.Stream.WriteByte(QuantizeRPM(_normalizedEngineRPM * 5000f, 5000f));
		RPCS("RPCStateUpdate", uLink.RPCMode.Others, isReliable: false, nonBufferedRPCLease);
	}

	/// <summary>
	/// Clamps to ±maxRpm, maps onto 0..250, and adds 1 for negative values. With the default max of
	/// 200, rpm 100 gives 187 and rpm -200 gives 1.
	/// </summary>
	protected byte QuantizeRPM(float rpm, float maxRpm = 200f)
	{
		return (byte)(((Mathf.Clamp(rpm, 0f - maxRpm, maxRpm) + maxRpm) / (maxRpm * 2f) * 250f + (float)((!(rpm < 0f)) ? 0 : 1)));
	}

	private void SleepWheels()
	{
		for (int i = 0; i < _wheels.Length; i++)
		{
			_wheels[i].Input.IsSleeping = true;
			_wheels[i].CalculateContacts();
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < _parkClamps.Length; i++)
		{
			if (_parkClamps[i] != null)
			{
				UnityEngine.Object.Destroy(_parkClamps[i].gameObject);
			}
		}
	}

	/// <summary>
	/// Reacts only to this vehicle's own storage. While unpowered with a driver, any storage change
	/// retries ConsumeFuel.
	/// </summary>
	private void StorageOnInvalidated(Inventory storage)
	{
		if (storage != _refCache.Storage)
		{
			Debug.LogError("Invalidated with unexpected storage!");
		}
		else if (!_powered && DriverSeat.Passenger != null)
		{
			ConsumeFuel();
		}
	}

	/// <summary>
	/// Power is cut when a part or the driver is missing. If the countdown still has time left,
	/// power returns without using fuel; otherwise one fuel item is consumed.
	/// </summary>
	private void ConsumeFuel()
	{
		if (!_hasEngine || !_hasGearbox || !IsKittedOut() || DriverSeat.Passenger == null)
		{
			_powered = false;
			InvalidateServer();
		}
		else if (!_powered && _nextFuelConsumption > 0f)
		{
			_powered = true;
			InvalidateServer();
		}
		else
		{
			_powered = true;
			// A zero return from ConsumeItem extends the countdown and keeps power. Any other
			// return cuts power and sets Sprint, which brakes the handbrake wheels.
			if (InventoryUtilities.ConsumeItem(_refCache.Storage, FuelItem, 1) == 0)
			{
				_nextFuelConsumption += _secondsPerFuelConsumption;
				_powered = true;
				InvalidateServer();
			}
			else if (_powered)
			{
				_powered = false;
				DriverSeat.CurrentInput.Sprint = true;
				InvalidateServer();
			}
		}
	}

	/// <summary>
	/// Parks an unpowered vehicle before trying to power it, so it is held if fuel fails.
	/// </summary>
	private void OnEnter()
	{
		if (!_powered)
		{
			Park();
		}
		if (DriverSeat.Passenger != null)
		{
			ConsumeFuel();
		}
	}

	/// <summary>
	/// Power is cut only when the last occupant leaves, but state is rebroadcast on every exit.
	/// </summary>
	private void OnExit()
	{
		if (IsEmpty())
		{
			_powered = false;
		}
		InvalidateServer();
	}

	/// <summary>
	/// Does nothing if already parked. The two clamps pull backward and forward, each at half the
	/// mass ratio.
	/// </summary>
	protected void Park()
	{
		if (!_isParked)
		{
			_isParked = true;
			_parkClamps[0].SetClamp(Vector3.back, PARK_CLAMP_MASS_RATIO);
			_parkClamps[1].SetClamp(Vector3.forward, PARK_CLAMP_MASS_RATIO);
		}
	}

	protected void UnPark()
	{
		for (int i = 0; i < _parkClamps.Length; i++)
		{
			_parkClamps[i].Break();
		}
		_isParked = false;
	}

	/// <summary>
	/// With forward throttle, the target is the lowest gear whose open speed range contains the
	/// speed; otherwise it is the highest such gear. It defaults to 0 when none match.
	/// </summary>
	private void UpdateGears(float normalizedSpeed, float throttle)
	{
		if (!_powered || _gears == null || _gears.Count == 0)
		{
			_normalizedEngineRPM = 0f;
			return;
		}
		int targetGear = 0;
		if (throttle > 0f)
		{
			for (int i = 0; i < _gears.Count; i++)
			{
				if (normalizedSpeed < _gears[i].MaxSpeed && normalizedSpeed > _gears[i].MinSpeed)
				{
					targetGear = i;
					break;
				}
			}
		}
		else
		{
			for (int i = _gears.Count - 1; i >= 0; i--)
			{
				if (normalizedSpeed > _gears[i].MinSpeed && normalizedSpeed < _gears[i].MaxSpeed)
				{
					targetGear = i;
					break;
				}
			}
		}
		_nextGearChangeTimeout -= Time.deltaTime;
		// Gear 0 with no throttle idles RPM down by 1 per second toward 0.
		if (_currentGear == 0 && Mathf.Abs(throttle) < 0.01f)
		{
			_normalizedEngineRPM -= 1f * Time.fixedDeltaTime;
			_normalizedEngineRPM = Mathf.Clamp01(_normalizedEngineRPM);
			return;
		}
		// During a pending shift, RPM falls 0.4 per second, and the target gear is adopted once
		// the delay expires.
		if (_timeTillGearChange >= 0f)
		{
			_timeTillGearChange -= Time.deltaTime;
			if (_timeTillGearChange >= 0f)
			{
				_normalizedEngineRPM -= 0.4f * Time.fixedDeltaTime;
				return;
			}
			_currentGear = targetGear;
		}
		GearCache gearCache = _gears[_currentGear];
		if (normalizedSpeed > gearCache.MinSpeed && normalizedSpeed < gearCache.MaxSpeed)
		{
			// Within a gear, RPM spans 0.5 to 1. For example, Min 0.2, Max 0.6 and speed 0.4 give
			// 0.75.
			_normalizedEngineRPM = 0.5f + 0.5f * Mathf.InverseLerp(gearCache.MinSpeed, gearCache.MaxSpeed, normalizedSpeed);
		}
		else if (_nextGearChangeTimeout <= 0f)
		{
			// Outside the gear's range, a shift is scheduled 0.5 s out, and no new one can start
			// for 2 s.
			_nextGearChangeTimeout = 2f;
			_timeTillGearChange = 0.5f;
		}
	}

	protected float GetTractionModifierForMaterial(EMaterialType material)
	{
		if (VehicleConfig.TractionLookup != null)
		{
			return VehicleConfig.TractionLookup.GetTractionModifier(material);
		}
		// Materials with no lookup get full traction.
		return 1f;
	}

	/// <summary>
	/// Removing the earlier buffered call leaves only the latest power and light state for clients
	/// that join later.
	/// </summary>
	protected override void InvalidateServer()
	{
		RemoveRPCsByName("UpdateStateClient");
		RPC("UpdateStateClient", uLink.RPCMode.AllBuffered, _powered, _lightsOn);
	}

	public float GetNormalizedSpeed()
	{
		return _normalizedSpeed;
	}

	public override bool IsKittedOut()
	{
		return _hasEngine && _hasGearbox;
	}

	public void SetSteerTorque(float torque)
	{
		_steerAssistMaxTorque = torque;
	}

	public void SetTopSpeed(float speed)
	{
	}

	public bool IsGrounded()
	{
		return _grounded;
	}

	public Vector3 GetNormal()
	{
		return _averageNormal;
	}

	/// <summary>
	/// Switches to the real rigidbody once, until StopCrash restores the overrides.
	/// </summary>
	public void Crash()
	{
		if (!_crashing)
		{
			SetRealRigidbody();
			_crashing = true;
		}
	}

	public void StopCrash()
	{
		if (_crashing)
		{
			SetRigidbodyOverrides();
			_crashing = false;
		}
	}

	public void SetHasEngine(bool hasEngine)
	{
		_hasEngine = hasEngine;
	}

	public void SetHasGearbox(bool hasGearbox)
	{
		_hasGearbox = hasGearbox;
	}

	public void SetSecondsPerFuel(float seconds)
	{
		_secondsPerFuelConsumption = seconds;
	}

	public void SetThrottleTorque(float torque)
	{
		_maxThrottleTorque = torque;
	}

	public void SetHasTailRotor(bool has)
	{
	}

	public void SetGears(List<GearCache> gears)
	{
		_gears = gears;
	}

	public ItemGeneratorAsset GetFuelItem()
	{
		return FuelItem;
	}

	public void SetPowered(bool powered)
	{
		_powered = powered;
	}

	public void SetHasRockets(bool b)
	{
	}

	public void OnParkClampBreak()
	{
		UnPark();
	}

	/// <summary>
	/// Applies the same scale to every wheel.
	/// </summary>
	public void SetTractionScale(float tractionScale)
	{
		for (int i = 0; i < _wheels.Length; i++)
		{
			_wheels[i].Input.TractionScale = tractionScale;
		}
	}

	/// <summary>
	/// Records the chassis contact first, so even a non-damaging hit counts as grounding.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		HandleCollision(collision);
		if (collision.contacts == null || collision.contacts.Length == 0)
		{
			return;
		}
		IVelocityProvider velocityProvider = collision.transform.GetComponentByInterfaceInAncestors<IVelocityProvider>();
		EntityStats entityStats = collision.transform.GetComponentInAncestors<EntityStats>();
		if (velocityProvider != null)
		{
			Vector3 relativeVelocity = collision.relativeVelocity * -2f;
			relativeVelocity.y = 0f;
			if (IsEmpty() || !_powered)
			{
				if (relativeVelocity.sqrMagnitude > 225f)
				{
					relativeVelocity = relativeVelocity.normalized * MAX_COLLISION_IMPULSE;
				}
			}
		}
		if (!_powered)
		{
			return;
		}
		// Damage needs relative speed above 10 m/s and a struck entity with stats, whose TimeAlive
		// value is not below 20.
		if (collision.relativeVelocity.sqrMagnitude > 100f && entityStats != null)
		{
			IEntityFluidEffect timeAliveEffect = entityStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.TimeAlive);
			if (timeAliveEffect != null && timeAliveEffect.GetValue(true) < 20f)
			{
				return;
			}
			// Damage grows with speed above 5 m/s. At 15 m/s, excessSpeed is 10, so 90 is removed from the
			// damage effect, and the source Value is −50.
			float excessSpeed = collision.relativeVelocity.magnitude - 5f;
			IEntityFluidEffect damageEffect = entityStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Damage);
			if (damageEffect != null)
			{
				CrashVehicle crashVehicle = entityStats.GetComponent<CrashVehicle>();
				// Skips a vehicle whose current passenger is the last driver of this one.
				if (crashVehicle != null)
				{
					GameObject passenger = crashVehicle.VehicleSeat.Passenger;
					if (passenger != null && passenger == DriverSeat.LastPassenger)
					{
						return;
					}
				}
				_collisionDamageSourceData.EntitySource = ((DriverSeat.Passenger != null) ? DriverSeat.Passenger : gameObject);
				_collisionDamageSourceData.Location = collision.contacts[0].point;
				_collisionDamageSourceData.Normal = collision.contacts[0].normal;
				_collisionDamageSourceData.Value = (0f - excessSpeed) * 5f;
				_collisionDamageSourceData.Velocity = collision.relativeVelocity * -100f;
				damageEffect.AddValue((0f - excessSpeed) * 9f, new EntityEffectSourceData
				{
					EntitySource = ((DriverSeat.Passenger != null) ? DriverSeat.Passenger : gameObject),
					HasLocation = true,
					Location = collision.contacts[0].point,
					Normal = collision.contacts[0].normal,
					Value = (0f - excessSpeed) * 5f,
					Velocity = collision.relativeVelocity * -100f,
					SourceDescriptionKey = "EntityStats/Sources/a Vehicle Impact"
				}, true, false);
			}
		}
		// An impact effect plays above about 5.5 m/s, with intensity rising to full at a squared
		// speed of 300.
		if (collision.relativeVelocity.sqrMagnitude > 30f)
		{
			EffectManagerServer.CarImpactServer(collision.contacts[0].point, Quaternion.identity, Mathf.InverseLerp(0f, 300f, collision.relativeVelocity.sqrMagnitude));
		}
	}

	private void OnCollisionStay(Collision collision)
	{
		HandleCollision(collision);
	}

	/// <summary>
	/// Only the first contact's normal is kept.
	/// </summary>
	private void HandleCollision(Collision collision)
	{
		if (collision.contacts.Length > 0)
		{
			_chassisContactNormal = collision.contacts[0].normal;
			_chassisGroundedLastFrame = true;
		}
		else
		{
			_chassisGroundedLastFrame = false;
		}
	}
}
