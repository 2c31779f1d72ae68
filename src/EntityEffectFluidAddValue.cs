/*
 * Makes a one-off addition of Amount * weight to the target's or hitbox's fluid effect after a
 * friendly-fire check. Apply returns whatever AddValue reports. Remove is empty, so the addition
 * is never undone.
 */
using System;
using ParadoxNotion.Design;

[Serializable]
[SDKScript]
public class EntityEffectFluidAddValue : EntityEffectBase
{
	public EntityFluidEffectKey Effect;

	public float Amount;

	public IEntityEffect Clone()
	{
		return new EntityEffectFluidAddValue
		{
			Effect = Effect,
			Amount = Amount
		};
	}

	public override float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		if (!CheckFriendlyFire(checkHostileFire: true, sourceData, target))
		{
			return 0f;
		}
		IEntityFluidEffect entityFluidEffect = ((hitbox != EHitboxItem.None) ? target.GetFluidEffectForHitbox(Effect, hitbox) : target.GetFluidEffect(Effect));
		if (entityFluidEffect == null)
		{
			return 0f;
		}
		// Apply returns 0 when the friendly-fire check fails or the fluid effect is missing.
		return entityFluidEffect.AddValue(Amount * weight, sourceData, true, true);
	}

	public override void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
	{
	}

	public override EntityFluidEffectKey GetEffectKey()
	{
		return Effect;
	}
}
