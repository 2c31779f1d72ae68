using UnityEngine;

/// <summary>
/// State of deterministic waypoint movement along a smoothed path. A value type, so assigning it
/// takes an independent snapshot (used for backup and restore).
/// </summary>
public struct WaypointState
{
	public Vector3 Position;

	/// <summary>
	/// Position snapped to the ground below the path.
	/// </summary>
	public Vector3 SnappedPosition;

	public Quaternion Rotation;

	/// <summary>
	/// Index of the path node the current segment starts at.
	/// </summary>
	public int CurrentPathNode;

	/// <summary>
	/// Time at which the current segment was entered.
	/// </summary>
	public float PrevNodeTime;

	/// <summary>
	/// Time at which the next node is reached.
	/// </summary>
	public float NextNodeTime;
}
