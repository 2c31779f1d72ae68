using UnityEngine;

// Token: 0x020004F6 RID: 1270
[SDKScript]
public interface IPhysicsTetherableProxy
{
	// Token: 0x06001ED0 RID: 7888
	Transform GetVisualTransform();

	// Token: 0x06001ED1 RID: 7889
	Vector3 GetTransformOffset();
}
