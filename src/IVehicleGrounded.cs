using UnityEngine;

// Token: 0x02000537 RID: 1335
public interface IVehicleGrounded : IVehicle
{
	// Token: 0x06001F98 RID: 8088
	void SetSteerTorque(float torque);

	// Token: 0x06001F99 RID: 8089
	void SetTopSpeed(float speed);

	// Token: 0x06001F9A RID: 8090
	bool IsGrounded();

	// Token: 0x06001F9B RID: 8091
	Vector3 GetNormal();

	// Token: 0x06001F9C RID: 8092
	void Crash();

	// Token: 0x06001F9D RID: 8093
	void StopCrash();
}
