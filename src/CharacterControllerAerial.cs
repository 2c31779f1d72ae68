/*
 * Moves the transform by velocity times deltaTime with no collision, snaps to targetRotation and
 * returns velocity unchanged.
 */
using UnityEngine;

public class CharacterControllerAerial : NetworkEntityComponentBase, ICharacterControllerAerial
{
	public Vector3 Move(Vector3 velocity, Quaternion targetRotation, float deltaTime, float turnSpeed)
	{
		base.transform.position += velocity * deltaTime;
		base.transform.rotation = targetRotation;
		return velocity;
	}

	public bool IsDebug = true;
}
