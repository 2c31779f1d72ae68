using UnityEngine;

// Token: 0x020004A9 RID: 1193
public interface IInitializeProjectileCallback
{
	// Token: 0x06001DFE RID: 7678
	void InitializeProjectileServer(SimpleProjectileManagerServer projectile);

	// Token: 0x06001DFF RID: 7679
	void InitializeProjectileClient(SimpleProjectileManagerClient projectile);

	// Token: 0x06001E00 RID: 7680
	void InitializeProjectileProxy(SimpleProjectileManagerProxy projectile);
}
