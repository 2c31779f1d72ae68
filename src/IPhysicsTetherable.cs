using UnityEngine;

// Token: 0x020004F5 RID: 1269
[SDKScript]
public interface IPhysicsTetherable
{
	// Token: 0x06001EDB RID: 7899
	Rigidbody GetRigidbody();

	// Token: 0x06001EDC RID: 7900
	Vector3 GetTetherPosition();

	// Token: 0x06001EDD RID: 7901
	HNetworkView GetNetworkView();

	// Token: 0x06001EDE RID: 7902
	void NotifyForce(Vector3 tetherableForce);
}
