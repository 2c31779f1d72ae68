using UnityEngine;

// Token: 0x0200052B RID: 1323
[SDKScript]
public interface ITrap
{
	// Token: 0x06001F5F RID: 8031
	void TriggerTrap(Collider other);
}
