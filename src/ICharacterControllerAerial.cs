/*
 * Declares one Move step from velocity, target rotation, frame time and turn speed.
 */
using UnityEngine;

public interface ICharacterControllerAerial
{
	Vector3 Move( Vector3 velocity, Quaternion targetRotation, float deltaTime, float turnSpeed );
}
