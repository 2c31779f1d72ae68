/*
 * Saved position, rotation, parent and destroy-on-reset flag of a GameObject.
 */
using UnityEngine;

public struct OriginalGameObjectState
{
	public Vector3 Position;

	public Quaternion Rotation;

	public Transform Parent;

	public bool DestroyOnReset;
}
