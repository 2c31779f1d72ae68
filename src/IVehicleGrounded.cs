/*
 * Ground vehicle with steering torque, top speed, grounded state, normal and crash control.
 */
using UnityEngine;

public interface IVehicleGrounded : IVehicle
{
	void SetSteerTorque(float torque);

	void SetTopSpeed(float speed);

	bool IsGrounded();

	Vector3 GetNormal();

	void Crash();

	void StopCrash();
}
