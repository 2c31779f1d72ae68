/*
 * Receives a rigidbody's initial position, velocity, rotation, angular velocity, kinematic flag
 * and mass.
 */
using UnityEngine;

public interface IRigidbodyInitialStateReceiver
{
	void SetRigidbodyInitialState(Vector3 position, Vector3 velocity, Quaternion rotation, Vector3 angVel, bool isKinematic, float mass);
}
