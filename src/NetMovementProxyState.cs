/*
 * One reusable snapshot of a remote player's movement, filled by NetMovementProxy. Reset zeroes
 * its vectors and clears its grounded, crouching, sprinting, jump and swimming flags.
 */
using UnityEngine;

public class NetMovementProxyState : IResetable
{
	public Vector3 GroundNormal;

	public Vector3 Position;

	public Vector3 Direction;

	public bool IsGrounded;

	public bool IsCrouching;

	public bool IsSighted;

	public bool IsSprinting;

	public bool RecentJump;

	public bool IsSwimming;

	public void Reset()
	{
		GroundNormal = Vector3.zero;
		Position = Vector3.zero;
		Direction = Vector3.zero;
		IsGrounded = false;
		IsCrouching = false;
		IsSprinting = false;
		RecentJump = false;
		IsSwimming = false;
	}
}
