using UnityEngine;

// Token: 0x0200053A RID: 1338
public interface IVelocityProvider
{
	// Token: 0x06001FAB RID: 8107
	Vector3 GetVelocity();

	// Token: 0x06001FAC RID: 8108
	void ApplyForce(Vector3 force);
}
