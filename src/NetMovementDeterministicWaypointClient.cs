/*
 * Smooths on the client an entity that follows deterministic waypoint paths from the common base.
 * Whenever UpdateToTime reports progress (each frame, on completion or on a new path), the
 * ground-snapped path position becomes the target. ReduceOffset then moves the transform to it,
 * lerping only the height and easing rotation over a time proportional to the angle. It also feeds
 * velocity and a yaw-rate lean to an IMovementResultHandler. It skips direction and animation work
 * while a SimpleClientLod reports the entity as hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetMovementDeterministicWaypointClient : NetMovementDeterministicWaypointCommon
{
	public bool AlignToGroundX = true;

	/// <summary>
	/// Applies only to height. At 5 and a deltaTime of 0.02, each frame closes 10% of the remaining
	/// height gap.
	/// </summary>
	public float PositionLerpCoeficient = 5f;

	public bool UseTilt;

	/// <summary>
	/// Turn duration scales with angle. For example, a 90-degree turn takes 1.8 seconds.
	/// </summary>
	public float RotationLerpTimePerDegree = 0.02f;

	private Vector3 _targetPosition;

	private Quaternion _targetRotation;

	private Vector3 _lastPosition;

	private Quaternion _lastRotation;

	private IMovementResultHandler _animInputs;

	private SimpleClientLod _lod;

	private bool _hasOffset;

	private Vector3 _velocity;

	private float _lastYRot;

	private float _rotationCompletionTime;

	private float _rotationStartTime;

	private Quaternion _rotationStart;

	public override void Awake()
	{
		base.Awake();
		PathCompleted += OnPathCompleted;
		_animInputs = gameObject.GetComponentByInterface<IMovementResultHandler>();
		_lod = GetComponentInChildren<SimpleClientLod>();
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		PathState.Position = Transform.position;
		AlignToSurface(false);
		Transform.position = PathState.SnappedPosition;
		_lastRotation = Quaternion.identity;
		_hasOffset = false;
		_lastPosition = PathState.SnappedPosition;
		_targetPosition = PathState.SnappedPosition;
		_targetRotation = Quaternion.identity;
		_velocity = Vector3.zero;
		_lastYRot = 0f;
	}

	protected void OnPathCompleted(bool success)
	{
		AlignToSurface(false);
		_targetPosition = PathState.SnappedPosition;
		_hasOffset = true;
		ReduceOffset();
	}

	public void Update()
	{
		float time = Time.time;
		if (UpdateToTime(time))
		{
			CalculateAngle(Time.time);
			AlignToSurface(false);
			_targetPosition = PathState.SnappedPosition;
			_hasOffset = true;
		}
		ReduceOffset();
	}

	public void ReduceOffset()
	{
		Vector3 position = Transform.position;
		// Without a pending offset or a target lock there is nothing to do. A lock keeps this
		// running every frame so the entity keeps facing it.
		if (!_hasOffset && !(TargetLock != null))
		{
			return;
		}
		// Counts as hidden only when a LOD component exists and reports it is not visible.
		bool hiddenByLod = !(_lod == null || _lod.Visible);
		if (!hiddenByLod)
		{
			if (TargetLock != null)
			{
				PathState.Rotation = Quaternion.LookRotation(TargetLock.position - _targetPosition);
			}
			UpdateCharacterDirection();
		}
		float time = Time.time;
		// The offset settles once the per-frame position change divided by deltaTime drops below
		// 0.0001 and the rotation window has ended.
		_hasOffset = !((_lastPosition - _targetPosition).sqrMagnitude / Time.deltaTime < 0.0001f && _rotationCompletionTime < time);
		// X and Z jump straight to the target. Leap paths also take the target height at once.
		float y = (!_currentPathIsLeap) ? Mathf.Lerp(_lastPosition.y, _targetPosition.y, PositionLerpCoeficient * Time.deltaTime) : _targetPosition.y;
		Vector3 newPosition = new Vector3(_targetPosition.x, y, _targetPosition.z);
		// Eases from the last applied rotation using the elapsed fraction of the rotation window,
		// and uses the target rotation once the window has passed.
		Quaternion newRotation = ((!(time > _rotationCompletionTime)) ? Quaternion.Slerp(_lastRotation, _targetRotation, Mathfx.EaseOutCurve(Mathf.InverseLerp(_rotationStartTime, _rotationCompletionTime, time))) : _targetRotation);
		if (!_hasOffset)
		{
			newPosition = _targetPosition;
			newRotation = _targetRotation;
			_hasOffset = false;
			_velocity = Vector3.zero;
		}
		else
		{
			_velocity = (newPosition - position) / Time.deltaTime;
		}
		if (!hiddenByLod && _animInputs != null)
		{
			// Yaw is normalized to 0–360, and lean is its change per second since the last frame.
			float yaw = (newRotation.eulerAngles.y + 360f) % 360f;
			_animInputs.SetLean((yaw - _lastYRot) / Time.deltaTime);
			_animInputs.SetVelocity(_velocity);
			_lastYRot = yaw;
		}
		// The transform is written only when the value actually changes.
		if (_lastPosition != newPosition)
		{
			_lastPosition = newPosition;
			Transform.position = _lastPosition;
		}
		if (_lastRotation != newRotation)
		{
			_lastRotation = newRotation;
			Transform.rotation = _lastRotation;
		}
	}

	public void UpdateCharacterDirection()
	{
		Quaternion yawRotation;
		Vector3 eulerAngles = PathState.Rotation.eulerAngles;
		yawRotation = Quaternion.AngleAxis(eulerAngles.y, Vector3.up);
		Quaternion newRotation;
		if (AlignToGroundX)
		{
			// Tilt comes from clipping the yaw's left vector against GroundNormal. A near-zero
			// result falls back to no tilt.
			Vector3 groundSide = Mathfx.QuakeClip(GroundNormal, yawRotation * Vector3.left, 1.011f);
			Quaternion groundTilt;
			if (groundSide.sqrMagnitude < 0.0001f)
			{
				groundTilt = Quaternion.identity;
			}
			else
			{
				groundTilt = Quaternion.FromToRotation(Vector3.up, groundSide);
			}
			newRotation = groundTilt;
		}
		else
		{
			newRotation = Quaternion.identity;
		}
		newRotation *= yawRotation;
		float angle = Quaternion.Angle(_targetRotation, newRotation);
		// Changes of 0.1 degrees or less are ignored so the rotation window is not restarted every
		// frame. A 45-degree change opens a 0.9-second window.
		if (angle > 0.1f)
		{
			_rotationStart = _lastRotation;
			_targetRotation = newRotation;
			_rotationCompletionTime = Time.time + RotationLerpTimePerDegree * angle;
			_rotationStartTime = Time.time;
		}
	}

	/// <summary>
	/// Advances to the current time immediately and marks an offset so the next ReduceOffset moves
	/// toward the new path.
	/// </summary>
	public override float SetNewPath(List<Vector3> path, EAIIntentionUrgency urgency, float pathStartTime)
	{
		float result = base.SetNewPath(path, urgency, pathStartTime);
		UpdateToTime(Time.time);
		_hasOffset = true;
		return result;
	}
}
