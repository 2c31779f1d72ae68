/*
 * Makes a one-off addition to a fluid effect. The amount is the reference curve evaluated at
 * InputValue, times PostMultiplier, times the weight. A failed friendly-fire check or a missing
 * fluid effect returns 0, and Remove does nothing.
 */
using System;
using ParadoxNotion.Design;

[Serializable]
[SDKScript]
public class EntityEffectFluidAddValueByReferenceCurve : EntityEffectBase
{
	public EntityFluidEffectKey Effect;

	public ReferenceCurve Curve;

	/// <summary>
	/// InputValue defaults to 1 here, whereas the continuous curve effect leaves it at 0.
	/// </summary>
	public float InputValue = 1f;

	public float PostMultiplier = 1f;

	public IEntityEffect Clone()
	{
		return new EntityEffectFluidAddValueByReferenceCurve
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
		// If the curve gives 4 at InputValue, with PostMultiplier 0.5 and weight 2, the addition
		// is 4 * 0.5 * 2 = 4.
		return entityFluidEffect.AddValue(Curve.Calculate(InputValue) * PostMultiplier * weight, sourceData, true, true);
	}

	public override void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
	{
	}

	public override EntityFluidEffectKey GetEffectKey()
	{
		return Effect;
	}
}
