/*
 * Adds a continuous contribution to a fluid effect, keyed by this effect's source key. The amount
 * is the reference curve evaluated at InputValue, times PostMultiplier, times the apply weight.
 * The friendly-fire check and the hitbox lookup come first, and a failure of either ends Apply
 * with 0. Remove looks up the fluid effect the same way and drops the keyed entry.
 */
using System;
using ParadoxNotion.Design;

[Serializable]
[SDKScript]
public class EntityEffectFluidAddContinuousByReferenceCurve : EntityEffectBase, IEntityEffect, IRefCounted
{
	public EntityFluidEffectKey Effect;

	public ReferenceCurve Curve;

	public float InputValue;

	public float PostMultiplier = 1f;

	public IEntityEffect Clone()
	{
		return new EntityEffectFluidAddContinuousByReferenceCurve
		{
			Effect = Effect,
			Curve = Curve,
			InputValue = InputValue,
			PostMultiplier = PostMultiplier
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
		// If the curve gives 2 at InputValue, with PostMultiplier 1.5 and weight 0.5, the
		// contribution is 2 * 1.5 * 0.5 = 1.5.
		entityFluidEffect.AddContinuousEffect(GetSourceKey(), GetAmount() * weight);
		return 0f;
	}

	public float GetAmount()
	{
		// GetAmount does not include the weight; Apply multiplies the weight in afterwards.
		return Curve.Calculate(InputValue) * PostMultiplier;
	}

	public override void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
	{
		IEntityFluidEffect entityFluidEffect = ((hitbox != EHitboxItem.None) ? target.GetFluidEffectForHitbox(Effect, hitbox) : target.GetFluidEffect(Effect));
		if (entityFluidEffect != null)
		{
			entityFluidEffect.RemoveContinuousEffect(GetSourceKey());
		}
	}

	public override EntityFluidEffectKey GetEffectKey()
	{
		return Effect;
	}
}
