/*
 * Reports a velocity and accepts applied forces.
 */
using UnityEngine;

public interface IVelocityProvider
{
	Vector3 GetVelocity();

	void ApplyForce(Vector3 force);
}
