/*
 * Simulates flight for a networked aerial creature. Each Simulate call turns the input flags into
 * thrust, braking, flaps, dives and gravity, then applies speed-dependent friction. It then hands
 * the velocity and a blended rotation to the aerial controller on the same object, and keeps the
 * velocity that returns. A coroutine started in Awake raycasts downward to measure altitude, lifts
 * the creature out of terrain, sets the grounded flag and fires OnLanded, which zeroes velocity.
 * _controller is only assigned in NetworkStart, so Simulate relies on NetworkStart having run
 * first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using uLink;

public class CharacterMotorAerialSimple : NetworkEntityComponentBase, IVelocityProvider
{
	public float AirAcceleration = 0.1f;

	public float AirDecceleration;

	public float BaseTurnSpeed = 3f;

	[HideInInspector]
	public float CurrentAirSpeed;

	[HideInInspector]
	public float CurrentAltitude;

	[HideInInspector]
	public float CurrentBrakingPower;

	[HideInInspector]
	public float CurrentFriction;

	[HideInInspector]
	public float CurrentTurnSpeed;

	public float DesiredAltitude = 70f;

	public float DiveStrength = 0.1f;

	public float FlapSpeed = 1f;

	public float FlapStrength = 1f;

	public float Gravity = -1f;

	public bool IsCurrentlyGrounded;

	public float MaxAirSpeed = 10f;

	[HideInInspector]
	public Vector3 ObjectSpaceVelocity;

	[HideInInspector]
	public UnityEvent OnLanded;

	private Quaternion _targetRotation;

	private float _timeSinceLastFlap;

	public float SideFriction = 0.9f;

	public Vector3 AimTarget;

	public AnimationCurve TurnSpeed = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

	private ICharacterControllerAerial _controller;

	private Vector3 _currentVelocity;

	public InputControls _inputControls;

	private Transform _transform;

	public float LowAltitudeThreshold = 3f;

	private WaitForSeconds longWait = new WaitForSeconds(1f);

	private WaitForSeconds medWait = new WaitForSeconds(0.25f);

	public Vector3 DirectionVector
	{
		get
		{
			return InputControls.DirectionVector;
		}
	}

	public float Speed { get; set; }

	public InputControls InputControls
	{
		get
		{
			return _inputControls;
		}
		set
		{
			_inputControls = value;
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

	public bool IsAlignToGroundX
	{
		get
		{
			return false;
		}
	}

	public bool IsGrounded
	{
		get
		{
			return IsCurrentlyGrounded;
		}
	}

	public void Simulate(float time)
	{
		InputControls inputControls = InputControls;
		// A zero AimTarget skips the whole step, so nothing moves or turns until an aim point is
		// set.
		if (!(AimTarget == Vector3.zero))
		{
			ObjectSpaceVelocity = _transform.rotation * CurrentVelocity;
			float thrust = 0f;
			if (inputControls.Forward)
			{
				thrust = AirAcceleration;
			}
			if (inputControls.Backward)
			{
				// While Backward is held, braking power eases toward AirDecceleration by 10% of
				// the gap per call; otherwise it decays toward zero by 20%. ApplyFriction
				// multiplies velocity by one minus this value.
				CurrentBrakingPower = Mathf.Lerp(CurrentBrakingPower, AirDecceleration, 0.1f);
			}
			else
			{
				CurrentBrakingPower = Mathf.Lerp(CurrentBrakingPower, 0f, 0.2f);
			}
			// steerWeight falls from 1 at rest to 0 at speed 10, e.g. speed 4 gives 0.6. Slow
			// flight therefore points thrust mostly toward AimTarget, and fast flight points it
			// along the current facing.
			float steerWeight = 1f - Mathf.Clamp(CurrentVelocity.magnitude / 10f, 0f, 1f);
			Vector3 acceleration = Vector3.Lerp(base.transform.forward, AimTarget, steerWeight) * thrust;
			CurrentVelocity += acceleration;
			// groundProximity is 1 on the ground and 0 at altitude 5 or above, e.g. altitude 2 gives 0.6; it
			// speeds flap recharge and weakens gravity near the ground.
			float groundProximity = 1f - Mathf.Clamp(CurrentAltitude, 0f, 5f) / 5f;
			_timeSinceLastFlap -= Time.deltaTime * FlapSpeed * (1f + groundProximity);
			if (inputControls.Jump)
			{
				if (_timeSinceLastFlap <= 0f)
				{
					CurrentVelocity += Vector3.up * FlapStrength;
					// Setting the timer to 1 starts the flap cooldown; with FlapSpeed 1 and high
					// altitude, it takes about one second before another flap.
					_timeSinceLastFlap = 1f;
				}
			}
			else if (inputControls.Crouch)
			{
				CurrentVelocity -= new Vector3(0f, DiveStrength, 0f);
			}
			// Gravity scales with (1 - groundProximity), so at altitude 0 none applies and the full Gravity
			// applies from altitude 5 up.
			CurrentVelocity += new Vector3(0f, Gravity * (1f - groundProximity), 0f);
			if (IsGrounded)
			{
				// On the ground only non-negative vertical velocity survives, so horizontal drift
				// stops but a flap can still lift off.
				CurrentVelocity = new Vector3(0f, Mathf.Clamp(CurrentVelocity.y, 0f, float.MaxValue), 0f);
			}
			else
			{
				Vector3 heading = new Vector3(AimTarget.x, 0f, AimTarget.z).normalized;
				// An AimTarget straight up or down has no horizontal part, so the heading falls
				// back to world forward to give LookRotation a usable direction.
				if (heading.sqrMagnitude == 0f)
				{
					heading = new Vector3(0f, 0f, 1f);
				}
				_targetRotation = Quaternion.LookRotation(heading);
			}
			// The curve is sampled at speed divided by an eighth of MaxAirSpeed, e.g. speed 2.5
			// with MaxAirSpeed 10 samples at 2.
			CurrentTurnSpeed = BaseTurnSpeed * TurnSpeed.Evaluate(CurrentVelocity.magnitude / (MaxAirSpeed / 8f));
			ApplyFriction();
			CurrentAirSpeed = CurrentVelocity.magnitude;
			if (!(CurrentVelocity.sqrMagnitude <= 0f))
			{
				Quaternion rotation = transform.rotation;
				// Turn speed, clamped to 0..1, is the blend factor toward _targetRotation. The
				// copied input is assigned back so DirectionVector reports the new facing.
				rotation = Quaternion.Lerp(rotation, _targetRotation, Mathf.Clamp(CurrentTurnSpeed, 0f, 1f));
				CurrentVelocity = _controller.Move(CurrentVelocity, rotation, time, CurrentTurnSpeed);
				inputControls.DirectionVector = rotation * Vector3.forward;
				InputControls = inputControls;
			}
		}
	}

	public void DisableMovement()
	{
	}

	public bool MotorActive()
	{
		return true;
	}

	public void UpdateCharacterDirection(bool p)
	{
	}

	public void EnableMovement()
	{
	}

	public Vector3 GetVelocity()
	{
		return CurrentVelocity;
	}

	public void ApplyForce(Vector3 force)
	{
		CurrentVelocity += force;
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		if (uLink.Network.isClient && networkView.isMine)
		{
			// Only the owning client points the camera at this creature.
			Object.FindObjectOfType<CameraManager>().SetTarget(gameObject);
		}
		_transform = transform;
		_controller = GameObjectExtensions.GetComponentByInterface<ICharacterControllerAerial>(this);
	}

	private void Awake()
	{
		CurrentVelocity = Vector3.zero;
		InputControls = default(InputControls);
		_transform = transform;
		OnLanded.AddListener(OnCreatureLanded);
		StartCoroutine(UpdateGrounded());
	}

	private void OnCreatureLanded()
	{
		CurrentVelocity = Vector3.zero;
	}

	private IEnumerator UpdateGrounded()
	{
		while (true)
		{
			int layerMask = (int)LayerMaskManager.PlayerAerial;
			RaycastHit hit;
			// The ray starts 100 units above the creature and reaches 600 units, so ground from
			// 100 above to 500 below is found; a miss sets altitude to 500.
			if (Physics.Raycast(new Ray(_transform.position + Vector3.up * 100f, Vector3.down), out hit, 600f, layerMask))
			{
				// A creature below the hit point is lifted onto it, which makes its altitude zero
				// and counts it as grounded.
				if (_transform.position.y < hit.point.y)
				{
					_transform.position = new Vector3(_transform.position.x, hit.point.y, _transform.position.z);
				}
				CurrentAltitude = (_transform.position - hit.point).y;
				if (CurrentAltitude < 5f)
				{
					_targetRotation *= Quaternion.Euler(hit.normal);
				}
			}
			else
			{
				CurrentAltitude = 500f;
			}
			bool lastGrounded = IsCurrentlyGrounded;
			IsCurrentlyGrounded = CurrentAltitude < 0.01f;
			// OnLanded fires only on the change from airborne to grounded, not on every grounded
			// check.
			if (IsCurrentlyGrounded != lastGrounded && IsCurrentlyGrounded)
			{
				OnLanded.Invoke();
			}
			// The check rate follows altitude: once a second above 10, every quarter second above
			// 5, and every frame below that.
			if (CurrentAltitude > 10f)
			{
				yield return longWait;
			}
			else if (CurrentAltitude > 5f)
			{
				yield return medWait;
			}
			else
			{
				yield return null;
			}
		}
	}

	private void ApplyFriction()
	{
		// Friction factor is 1 - (speed/MaxAirSpeed)^2, e.g. speed 5 with MaxAirSpeed 10 gives
		// 0.75; at or above MaxAirSpeed the factor is zero.
		CurrentFriction = Mathf.Clamp01(1f - Mathf.Pow(CurrentVelocity.magnitude / MaxAirSpeed, 2f));
		CurrentVelocity *= CurrentFriction * (1f - CurrentBrakingPower);
		Vector3 clipped = Mathfx.QuakeClip(CurrentVelocity, transform.right, 1f);
		// The horizontal part moves halfway toward the result of Mathfx.QuakeClip against
		// transform.right, while the vertical velocity is kept.
		CurrentVelocity = Vector3.Lerp(CurrentVelocity, new Vector3(clipped.x, CurrentVelocity.y, clipped.z), 0.5f);
	}
}
