/*
 * Drives the animators of the characters seated in one vehicle, which seats add and remove through
 * RegisterAnimator and DeregisterAnimator. After OnNetInstantiate, two coroutines sample the
 * vehicle's speed every 0.25 s and fire occasional random head turns. Each frame, Update blends
 * speed, drift, grounded weight, pitch and turn rate and writes them to every active third-person
 * animator. Other code supplies the drift and grounded targets through SetDriftWeight and
 * SetIsGrounded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[SDKScript]
public class VehiclePlayerAnimator : HurtMonoBehavior
{
	public float DriftBlendSpeed = 3f;

	public bool SetDrift;

	public string DriftFloatName;

	public float GroundOnSpeed = 3f;

	public float GroundOffSpeed = 1.25f;

	public bool SetGrounded;

	public string GroundedFloatName;

	[FormerlySerializedAs("SetInputVertical")]
	public bool SetPitch;

	[FormerlySerializedAs("InputVerticalFloatName")]
	public string PitchFloatName;

	[FormerlySerializedAs("InputBlendSpeed")]
	public float TurnRateBlendSpeed = 2f;

	[FormerlySerializedAs("SetInputHorizontal")]
	public bool SetTurnRate;

	[FormerlySerializedAs("InputHorizontalFloatName")]
	public string TurnRateFloatName;

	public float SpeedChaseAmount = 5f;

	private float _drift;

	private float _groundedWeight;

	private bool _grounded;

	private float _driftTarget;

	public float Speed;

	private float _targetSpeed;

	private Vector3 _lastPosition;

	private List<CharacterAnimationInputs> _animators;

	private float _turnRate;

	private VehicleProxyBase _vehicleClient;

	private Coroutine _headCoroutine;

	private Coroutine _speedCoroutine;

	private void Awake()
	{
		_animators = new List<CharacterAnimationInputs>();
		_lastPosition = base.transform.position;
		_vehicleClient = GetComponent<VehicleProxyBase>();
	}

	private IEnumerator HeadTurn()
	{
		while (true)
		{
			// The wait grows with occupancy, for example 8 s with 3 animators; one random animator
			// then gets the trigger with a 30% chance.
			yield return new WaitForSeconds(2 + _animators.Count * 2);
			if (_animators.Count > 0)
			{
				CharacterAnimationInputs characterAnimationInputs = _animators.Random();
				if (0.7f < UnityEngine.Random.value && characterAnimationInputs.isActiveAndEnabled)
				{
					characterAnimationInputs.SetTrigger("RandomHead");
				}
			}
		}
	}

	private IEnumerator UpdateSpeed()
	{
		WaitForSeconds waiter = new WaitForSeconds(0.25f);
		while (true)
		{
			// Distance moved over 0.25 s times 4 gives units per second.
			_targetSpeed = (_lastPosition - base.transform.position).magnitude * 4f;
			_lastPosition = base.transform.position;
			yield return waiter;
		}
	}

	public void OnNetInstantiate()
	{
		_lastPosition = base.transform.position;
		// Stopping the old coroutines first keeps a repeated OnNetInstantiate from running
		// duplicates.
		if (_headCoroutine != null)
		{
			StopCoroutine(_headCoroutine);
		}
		if (_speedCoroutine != null)
		{
			StopCoroutine(_speedCoroutine);
		}
		_headCoroutine = StartCoroutine(HeadTurn());
		_speedCoroutine = StartCoroutine(UpdateSpeed());
	}

	public void RegisterAnimator(CharacterAnimationInputs animator)
	{
		// A duplicate is logged but still added, so the list can hold it twice; DeregisterAnimator
		// removes one entry per call.
		if (_animators.Contains(animator))
		{
			Debug.LogError("VehiclePlayerAnimator already had this animator!", animator);
		}
		_animators.Add(animator);
		animator.SetInVehicle(inVehicle: true);
	}

	public void DeregisterAnimator(CharacterAnimationInputs animator)
	{
		if (!_animators.Remove(animator))
		{
			Debug.LogError("VehiclePlayerAnimator failed to remove this animator!", animator);
		}
		animator.SetInVehicle(inVehicle: false);
	}

	private void Update()
	{
		// With no one seated, nothing is blended and all values keep their last state.
		if (_animators.Count == 0)
		{
			return;
		}
		Speed = Mathf.Lerp(Speed, _targetSpeed, Time.deltaTime * SpeedChaseAmount);
		_drift = Mathf.MoveTowards(_drift, _driftTarget, DriftBlendSpeed * Time.deltaTime);
		// Grounded weight rises toward 1 at GroundOnSpeed per second and falls toward 0 at
		// GroundOffSpeed per second.
		_groundedWeight = Mathf.MoveTowards(_groundedWeight, (!_grounded) ? 0 : 1, (!_grounded) ? (GroundOffSpeed * Time.deltaTime) : (GroundOnSpeed * Time.deltaTime));
		Vector3 flatForward = Vector3.ProjectOnPlane(base.transform.forward, Vector3.up);
		// Nose up gives a negative angle; for example, 30 degrees up gives -30, which InverseLerp
		// maps to 0.3, so the blend is -0.4. Angles past 75 clamp to ±1.
		float pitch = Vector3.Angle(flatForward, base.transform.forward) * Mathf.Sign(0f - Vector3.Dot(base.transform.forward, Vector3.up));
		float pitchBlend = Mathf.InverseLerp(-75f, 75f, pitch) * 2f - 1f;
		for (int i = 0; i < _animators.Count; i++)
		{
			CharacterAnimationInputs characterAnimationInputs = _animators[i];
			// Inactive and first-person animators get no values.
			if (!characterAnimationInputs.isActiveAndEnabled || characterAnimationInputs.IsFirstPerson)
			{
				continue;
			}
			characterAnimationInputs.SetFloat("VehicleSpeed", Speed);
			if (SetDrift)
			{
				characterAnimationInputs.SetFloat(DriftFloatName, _drift);
			}
			if (SetGrounded)
			{
				characterAnimationInputs.SetFloat(GroundedFloatName, _groundedWeight);
			}
			if (SetPitch)
			{
				characterAnimationInputs.SetFloat(PitchFloatName, pitchBlend);
			}
			if (SetTurnRate)
			{
				// Reads the driver seat's input: left gives -1 and wins over right, right gives 1,
				// neither gives 0.
				int turnInput = ((!_vehicleClient.DriverSeat.CurrentInput.StrafeLeft) ? (_vehicleClient.DriverSeat.CurrentInput.StrafeRight ? 1 : 0) : (-1));
				_turnRate = Mathf.MoveTowards(_turnRate, turnInput, TurnRateBlendSpeed * Time.deltaTime);
				characterAnimationInputs.SetFloat(TurnRateFloatName, _turnRate);
			}
		}
	}

	public void SetDriftWeight(float value)
	{
		// Values outside 0 to 1 are clamped before Update blends toward them.
		_driftTarget = Mathf.Clamp01(value);
	}

	public void SetIsGrounded(bool value)
	{
		_grounded = value;
	}
}
