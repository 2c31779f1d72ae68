/*
 * One reusable rigidbody snapshot; Reset returns it to origin, identity rotation and not resting.
 */
using UnityEngine;

public class NetMovementRigidBodyProxyState : IResetable
{
	public Vector3 Position;

	public Quaternion Rotation;

	public bool IsResting;

	public void Reset()
	{
		Position = Vector3.zero;
		Rotation = Quaternion.identity;
		IsResting = false;
	}
}
