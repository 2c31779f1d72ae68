using JetBrains.Annotations;
using UnityEngine;

// Token: 0x02000468 RID: 1128
[AOTClone]
[SDKScript]
public interface IEntityEffect : IRefCounted
{
	// Token: 0x06001C24 RID: 7204
	float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f);

	// Token: 0x06001C25 RID: 7205
	void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None);

	// Token: 0x06001C26 RID: 7206
	float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f);

	// Token: 0x06001C27 RID: 7207
	void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None);

	// Token: 0x06001C28 RID: 7208
	void SetSourceKey(object state);

	// Token: 0x06001C29 RID: 7209
	EntityFluidEffectKey GetEffectKey();
}
