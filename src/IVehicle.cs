using UnityEngine;

// Token: 0x02000533 RID: 1331
public interface IVehicle
{
	// Token: 0x06001F84 RID: 8068
	bool HasDriver();

	// Token: 0x06001F85 RID: 8069
	GameObject GetDriver();

	// Token: 0x06001F86 RID: 8070
	bool IsEmpty();

	// Token: 0x06001F87 RID: 8071
	void EnsureEmpty(bool killPassengers = false, Inventory deathDropStorage = null);

	// Token: 0x06001F88 RID: 8072
	bool IsSleeping();

	// Token: 0x06001F89 RID: 8073
	bool IsKittedOut();

	// Token: 0x06001F8A RID: 8074
	void SetMass(float mass);

	// Token: 0x06001F8B RID: 8075
	Transform GetTransform();

	// Token: 0x06001F8C RID: 8076
	Vector3 GetVelocity();

	// Token: 0x06001F8D RID: 8077
	VehiclePassenger[] GetPassengers();
}
