/*
 * Moves an entity along a list of points as a pure function of time, so that any machine given the
 * same path and start time computes the same position. SetNewPath or LeapTowards loads a path,
 * snaps its points to the ground and schedules the current segment. UpdateToTime then advances
 * segment by segment through LoadNewNode and interpolates within the current segment, bending
 * leaps into an arc. Speed is ConstantSpeed scaled by an urgency multiplier. A CurrentPathNode of
 * -2 means stopped, and BackupState and LoadState save and restore PathState through a second
 * field.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetMovementDeterministicWaypointCommon : NetworkEntityComponentBase
{
	/// <summary>
	/// The only shown call passes true, from UpdateToTime when time runs past the last segment.
	/// </summary>
	public delegate void PathCompletedEvent(bool success);

	/// <summary>
	/// LeapTowards sets this to the straight-line leap distance, so the arc's height grows with the
	/// length of the leap.
	/// </summary>
	protected float _leapLengthMultiplier;

	[System.NonSerialized]
	public List<Vector3> SmoothPath;

	[System.NonSerialized]
	public Quaternion? DirectionLock;

	[System.NonSerialized]
	public EAIIntentionUrgency Urgency;

	[System.NonSerialized]
	public Transform TargetLock;

	public PathCompletedEvent PathCompleted;

	protected Vector3 GroundNormal;

	/// <summary>
	/// CurrentPathNode is the index of the current segment's start point, and -2 means stopped.
	/// PrevNodeTime and NextNodeTime are the times at which the entity is at that segment's start
	/// and end.
	/// </summary>
	protected WaypointState PathState;

	/// <summary>
	/// Units per second from CalculateSpeed; every segment's duration is its length divided by
	/// this.
	/// </summary>
	protected float _currentFullSpeed;

	protected int _pathMask;

	protected int _alignMask;

	protected Transform Transform;

	protected WaypointState _backupState;

	protected bool _currentPathIsLeap;

	protected Vector3 _leapUpVector;

	/// <summary>
	/// Added to each leap's duration. UpdateToTime also holds forward progress at zero for this
	/// long at the start of a leap.
	/// </summary>
	public float LeapConstantTimeAddition;

	public float LeapSpeedMultipler = 3.5f;

	public float UrgentSpeedMultipler = 3f;

	public float LazySpeedMultiplier = 0.03f;

	public float ConstantSpeed = 3f;

	public float MaxMoveSpeed = 8f;

	/// <summary>
	/// Evaluated at leap progress, multiplied by the leap length and applied along _leapUpVector.
	/// The default curve is flat at zero, so leaps stay level.
	/// </summary>
	public AnimationCurve LeapArcHeight = AnimationCurve.Linear(0f, 0f, 1f, 0f);

	/// <summary>
	/// Remaps the leap's time fraction to its forward fraction; the default curve leaves it
	/// unchanged.
	/// </summary>
	public AnimationCurve LeapArcForward = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	public int CurrentPathNode
	{
		get
		{
			return PathState.CurrentPathNode;
		}
		set
		{
			PathState.CurrentPathNode = value;
		}
	}

	/// <summary>
	/// Any value of -2 or lower makes UpdateToTime return false at once.
	/// </summary>
	public void Stop()
	{
		PathState.CurrentPathNode = -2;
	}

	public virtual void Awake()
	{
		Transform = base.transform;
		_pathMask = LayerMaskManager.TerrainAndConstructions;
		_alignMask = LayerMaskManager.TerrainConstructionsMachines;
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		SmoothPath = null;
		DirectionLock = null;
		PathState.PrevNodeTime = 0f;
		PathState.CurrentPathNode = -2;
		PathState.NextNodeTime = -1f;
		Urgency = EAIIntentionUrgency.Lazy;
		PathState.Position = Vector3.zero;
		PathState.Rotation = Quaternion.identity;
		_currentFullSpeed = 0f;
		_currentPathIsLeap = false;
	}

	/// <summary>
	/// Returns false only when stopped. Each pass of the loop moves to the next segment until the
	/// current one contains time. If the path runs out, the entity is placed on the last point,
	/// stopped, and PathCompleted fires. For a segment from 10 s to 12 s at time 11, value is 0.5.
	/// </summary>
	public bool UpdateToTime(float time)
	{
		if (PathState.CurrentPathNode <= -2)
		{
			return false;
		}
		while (time > PathState.NextNodeTime)
		{
			if (!LoadNewNode())
			{
				PathState.Position = SmoothPath[SmoothPath.Count - 1];
				PathState.CurrentPathNode = -2;
				if (PathCompleted != null)
				{
					PathCompleted(success: true);
				}
				return true;
			}
		}
		float value = Mathf.InverseLerp(PathState.PrevNodeTime, PathState.NextNodeTime, time);
		if (_currentPathIsLeap)
		{
			// Example: PrevNodeTime 10, LeapConstantTimeAddition 0.5 and NextNodeTime 12 at time
			// 11 give InverseLerp(10.5, 12, 11) = 0.333 before the curve is applied.
			value = Mathf.InverseLerp(PathState.PrevNodeTime + LeapConstantTimeAddition, PathState.NextNodeTime, time);
			value = LeapArcForward.Evaluate(value);
		}
		PathState.Position = LerpPositions(SmoothPath[PathState.CurrentPathNode], SmoothPath[PathState.CurrentPathNode + 1], value);
		if (_currentPathIsLeap)
		{
			PathState.Position += _leapUpVector * LeapArcHeight.Evaluate(value) * _leapLengthMultiplier;
		}
		return true;
	}

	/// <summary>
	/// Faces along the current segment. When Mathfx.Approx treats the segment as near zero, the
	/// earlier rotation is kept, because LookRotation needs a non-zero direction.
	/// </summary>
	protected void CalculateAngle(float time)
	{
		if (DirectionLock.HasValue)
		{
			PathState.Rotation = DirectionLock.Value;
		}
		if (PathState.CurrentPathNode < SmoothPath.Count - 1 && PathState.CurrentPathNode >= 0)
		{
			if (!Mathfx.Approx(SmoothPath[PathState.CurrentPathNode + 1] - SmoothPath[PathState.CurrentPathNode], Vector3.zero, 0.01f))
			{
				PathState.Rotation = Quaternion.LookRotation(SmoothPath[PathState.CurrentPathNode + 1] - SmoothPath[PathState.CurrentPathNode]);
			}
		}
	}

	protected void AlignToSurface(bool overrideServer = false)
	{
		// Runs on the server only when overrideServer is set.
		if (uLink.Network.isServer && !overrideServer)
		{
			return;
		}
		// Leaps skip the ground check, so an airborne entity is not pulled down to the surface.
		if (_currentPathIsLeap)
		{
			GroundNormal = _leapUpVector;
			PathState.SnappedPosition = PathState.Position;
			return;
		}
		// Three downward casts start 2, 5 and 50 units above the point and reach progressively
		// further down. This finds ground close below first, then ground higher above or far
		// below.
		if (Physics.Raycast(PathState.Position + Vector3.up * 2f, Vector3.down, out var hitInfo, 5f, _alignMask) || Physics.Raycast(PathState.Position + Vector3.up * 5f, Vector3.down, out hitInfo, 10f, _alignMask) || Physics.Raycast(PathState.Position + Vector3.up * 50f, Vector3.down, out hitInfo, 200f, _alignMask))
		{
			PathState.SnappedPosition = hitInfo.point;
		}
		GroundNormal = hitInfo.normal;
	}

	public Vector3 LerpPositions(Vector3 start, Vector3 end, float value)
	{
		return Vector3.Lerp(start, end, value);
	}

	/// <summary>
	/// Returns false when already on the last segment (index Count - 2). Otherwise it chains the
	/// new segment's start onto the old end time. Example: a segment 6 units long at speed 3 ends 2
	/// s after the previous one.
	/// </summary>
	public bool LoadNewNode()
	{
		if (PathState.CurrentPathNode >= SmoothPath.Count - 2)
		{
			PathState.NextNodeTime = -1f;
			return false;
		}
		PathState.CurrentPathNode++;
		PathState.PrevNodeTime = PathState.NextNodeTime;
		float segmentLength = Vector3.Distance(SmoothPath[PathState.CurrentPathNode], SmoothPath[PathState.CurrentPathNode + 1]);
		PathState.NextNodeTime += segmentLength / _currentFullSpeed;
		return true;
	}

	/// <summary>
	/// Joins the entity's current position into the new path. Among the first four points, it picks
	/// the first one reachable at MaxMoveSpeed before that point's scheduled arrival. The current
	/// position is inserted just before that point, and the points ahead of it are skipped.
	/// </summary>
	private void AppendPath(float startTime)
	{
		if (_currentPathIsLeap)
		{
			_currentPathIsLeap = false;
			Debug.LogWarning("Got an append on a leap path, unexpected");
		}
		Vector3 position = PathState.Position;
		float nextNodeTime = startTime;
		int joinNode = 0;
		// Example: startTime is now + 1 and point 0 is 10 away, so at speed 8 it needs 1.25 s and
		// is not reachable. Segment 0-1 is 3 long at speed 3, making point 1 due at now + 2. If
		// point 1 is 12 away it needs 1.5 s, so joinNode becomes 1.
		for (int i = 0; i < 4 && i < SmoothPath.Count - 1; i++)
		{
			if ((SmoothPath[i] - position).magnitude / MaxMoveSpeed < nextNodeTime - Time.time)
			{
				joinNode = i;
				break;
			}
			nextNodeTime += (SmoothPath[i] - SmoothPath[i + 1]).magnitude / _currentFullSpeed;
		}
		// When no candidate qualifies, or the first point does, the joined segment ends at
		// startTime.
		if (joinNode == 0)
		{
			nextNodeTime = startTime;
		}
		SmoothPath.Insert(joinNode, position);
		PathState.CurrentPathNode = joinNode;
		PathState.PrevNodeTime = Time.time;
		PathState.NextNodeTime = nextNodeTime;
		CheckSpeed();
	}

	public void CheckSpeed()
	{
	}

	/// <summary>
	/// Clamps startNode into the valid segment range. It returns the transform's rotation for -1,
	/// for a single-point path, or for a segment shorter than 0.1 units (squared length under
	/// 0.01).
	/// </summary>
	public Quaternion GetEdgeRotation(int startNode)
	{
		if (startNode == -1 || SmoothPath.Count == 1)
		{
			return Transform.rotation;
		}
		if (startNode >= SmoothPath.Count - 1)
		{
			startNode = SmoothPath.Count - 2;
		}
		if (startNode < 0)
		{
			startNode = 0;
		}
		if ((SmoothPath[startNode + 1] - SmoothPath[startNode]).sqrMagnitude < 0.01f)
		{
			return Transform.rotation;
		}
		return Quaternion.LookRotation(SmoothPath[startNode + 1] - SmoothPath[startNode]);
	}

	/// <summary>
	/// Rejects paths with fewer than two points and returns 0. Otherwise it sets speed, snaps and
	/// joins the path, then adds every remaining segment's duration to the joined segment's end.
	/// The result is the number of seconds from now until the path finishes.
	/// </summary>
	public virtual float SetNewPath(List<Vector3> path, EAIIntentionUrgency urgency, float pathStartTime)
	{
		if (path.Count < 2)
		{
			Debug.LogError("Somehow got a path with less than 2 nodes");
			return 0f;
		}
		_currentPathIsLeap = false;
		Urgency = urgency;
		_currentFullSpeed = CalculateSpeed(Urgency);
		SmoothPath = path;
		SnapPath(SmoothPath);
		AppendPath(pathStartTime);
		float endTime = PathState.NextNodeTime;
		for (int i = PathState.CurrentPathNode + 1; i < SmoothPath.Count - 1; i++)
		{
			endTime += Vector3.Distance(SmoothPath[i], SmoothPath[i + 1]) / _currentFullSpeed;
		}
		return endTime - Time.time;
	}

	/// <summary>
	/// Casts down from 3, 8 and 50 units above each point. Points with no hit keep their original
	/// position.
	/// </summary>
	private void SnapPath(List<Vector3> path)
	{
		for (int i = 0; i < path.Count; i++)
		{
			if (Physics.Raycast(path[i] + Vector3.up * 3f, Vector3.down, out var hitInfo, 6f, _pathMask) || Physics.Raycast(path[i] + Vector3.up * 8f, Vector3.down, out hitInfo, 16f, _pathMask) || Physics.Raycast(path[i] + Vector3.up * 50f, Vector3.down, out hitInfo, 200f, _pathMask))
			{
				path[i] = hitInfo.point;
			}
		}
	}

	/// <summary>
	/// Urgent multiplies by 3, Lazy by 0.03, Leap by 3.5 and any other urgency by 1. Example:
	/// Urgent with ConstantSpeed 3 gives 9 units/s.
	/// </summary>
	public float CalculateSpeed(EAIIntentionUrgency urgency)
	{
		float multiplier = ((urgency != EAIIntentionUrgency.Urgent) ? ((urgency != EAIIntentionUrgency.Lazy) ? ((urgency == EAIIntentionUrgency.Leap) ? LeapSpeedMultipler : 1f) : LazySpeedMultiplier) : UrgentSpeedMultipler);
		return multiplier * ConstantSpeed;
	}

	/// <summary>
	/// Builds a two-point path in a pooled list, from the current transform position to target. The
	/// duration is min(deadLine, distance / speed + LeapConstantTimeAddition). Example: 7 units at
	/// Leap speed 10.5 takes 0.667 s plus the addition.
	/// </summary>
	public float LeapTowards(Vector3 target, EAIIntentionUrgency urgency, float deadLine = float.MaxValue)
	{
		Urgency = urgency;
		_currentFullSpeed = CalculateSpeed(Urgency);
		Vector3 away = Transform.position - target;
		float magnitude = away.magnitude;
		Vector3 awayDirection = away / magnitude;
		_leapLengthMultiplier = magnitude;
		_currentPathIsLeap = true;
		_leapUpVector = Vector3.up;
		float duration = Mathf.Min(deadLine, magnitude / _currentFullSpeed + LeapConstantTimeAddition);
		SmoothPath = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<Vector3>>();
		SmoothPath.Clear();
		SmoothPath.Add(Transform.position);
		SmoothPath.Add(target);
		PathState.CurrentPathNode = 0;
		PathState.PrevNodeTime = Time.time;
		PathState.NextNodeTime = Time.time + duration;
		SnapPath(SmoothPath);
		return duration;
	}

	/// <summary>
	/// Pairs with LoadState, which assigns _backupState back to PathState.
	/// </summary>
	public void BackupState()
	{
		_backupState = PathState;
	}

	public void LoadState()
	{
		PathState = _backupState;
	}

	public WaypointState GetState()
	{
		return PathState;
	}
}
