using UnityEngine;

// Token: 0x0200048C RID: 1164
public interface IExpirableProjectile
{
	// Token: 0x06001D7D RID: 7549
	void ServerImpact();
}
