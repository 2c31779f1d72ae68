using UnityEngine;

// Token: 0x0200048F RID: 1167
public interface IExplosion
{
	// Token: 0x06001D86 RID: 7558
	void Explode();

	// Token: 0x06001D87 RID: 7559
	void SetData(ExplosionConfiguration configuration);
}
