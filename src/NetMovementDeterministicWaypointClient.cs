using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Smooths server-driven waypoint motion: path state gives targets, and the transform eases toward
/// them each frame.
/// </summary>
public class NetMovementDeterministicWaypointClient : NetMovementDeterministicWaypointCommon
{
	public bool AlignToGroundX = true;

	public float PositionLerpCoeficient = 5f;

	public bool UseTilt;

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
		if (!_hasOffset && !(TargetLock != null))
		{
			return;
		}
		// Hidden by LOD, rotation targets and animation inputs are skipped; position still moves.
		bool flag = !(_lod == null || _lod.Visible);
		if (!flag)
		{
			if (TargetLock != null)
			{
				PathState.Rotation = Quaternion.LookRotation(TargetLock.position - _targetPosition);
			}
			UpdateCharacterDirection();
		}
		float time = Time.time;
		// Stays active until position changes less than 0.0001 per second and the rotation ease
		// has finished.
		_hasOffset = !((_lastPosition - _targetPosition).sqrMagnitude / Time.deltaTime < 0.0001f && _rotationCompletionTime < time);
		// Leaps snap height; otherwise height eases to the ground, x and z being taken directly.
		float y = (!_currentPathIsLeap) ? Mathf.Lerp(_lastPosition.y, _targetPosition.y, PositionLerpCoeficient * Time.deltaTime) : _targetPosition.y;
		Vector3 vector = new Vector3(_targetPosition.x, y, _targetPosition.z);
		Quaternion quaternion = ((!(time > _rotationCompletionTime)) ? Quaternion.Slerp(_lastRotation, _targetRotation, Mathfx.EaseOutCurve(Mathf.InverseLerp(_rotationStartTime, _rotationCompletionTime, time))) : _targetRotation);
		if (!_hasOffset)
		{
			vector = _targetPosition;
			quaternion = _targetRotation;
			_hasOffset = false;
			_velocity = Vector3.zero;
		}
		else
		{
			_velocity = (vector - position) / Time.deltaTime;
		}
		if (!flag && _animInputs != null)
		{
			// Yaw normalised to 0 to 360; a wrap across 0 shows as a large one-frame lean spike.
			float y2 = (quaternion.eulerAngles.y + 360f) % 360f;
			_animInputs.SetLean((y2 - _lastYRot) / Time.deltaTime);
			_animInputs.SetVelocity(_velocity);
			_lastYRot = y2;
		}
		if (_lastPosition != vector)
		{
			_lastPosition = vector;
			Transform.position = _lastPosition;
		}
		if (_lastRotation != quaternion)
		{
			_lastRotation = quaternion;
			Transform.rotation = _lastRotation;
		}
	}

	public void UpdateCharacterDirection()
	{
		Quaternion quaternion;
		Vector3 eulerAngles = PathState.Rotation.eulerAngles;
		quaternion = Quaternion.AngleAxis(eulerAngles.y, Vector3.up);
		Quaternion quaternion2;
		if (AlignToGroundX)
		{
			// Ground alignment tilts only when the projected side vector is long enough to define
			// an up direction.
			Vector3 vector = Mathfx.QuakeClip(GroundNormal, quaternion * Vector3.left, 1.011f);
			Quaternion quaternion3;
			if (vector.sqrMagnitude < 0.0001f)
			{
				quaternion3 = Quaternion.identity;
			}
			else
			{
				Quaternion quaternion4 = Quaternion.FromToRotation(Vector3.up, vector);
				quaternion3 = quaternion4;
			}
			quaternion2 = quaternion3;
		}
		else
		{
			quaternion2 = Quaternion.identity;
		}
		quaternion2 *= quaternion;
		float num = Quaternion.Angle(_targetRotation, quaternion2);
		// Rotation changes under 0.1 degrees are ignored; larger ones take time proportional to
		// angle, e.g. 90 degrees at 0.02 gives 1.8 s.
		if (num > 0.1f)
		{
			_rotationStart = _lastRotation;
			_targetRotation = quaternion2;
			_rotationCompletionTime = Time.time + RotationLerpTimePerDegree * num;
			_rotationStartTime = Time.time;
		}
	}

	public override float SetNewPath(List<Vector3> path, EAIIntentionUrgency urgency, float pathStartTime)
	{
		float result = base.SetNewPath(path, urgency, pathStartTime);
		UpdateToTime(Time.time);
		_hasOffset = true;
		return result;
	}
}
