using UnityEngine;

/// <summary>
/// Vehicle with driver, passenger, emptiness, sleep and kit checks, mass, transform and velocity.
/// </summary>
public interface IVehicle
{
	bool HasDriver();

	GameObject GetDriver();

	bool IsEmpty();

	void EnsureEmpty(bool killPassengers = false, Inventory deathDropStorage = null);

	bool IsSleeping();

	bool IsKittedOut();

	void SetMass(float mass);

	Transform GetTransform();

	Vector3 GetVelocity();

	VehiclePassenger[] GetPassengers();
}
