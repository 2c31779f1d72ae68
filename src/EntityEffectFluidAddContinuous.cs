/*
 * Adds a continuous contribution of Amount * weight to the fluid effect named by Effect, on either
 * the whole target or a single hitbox. The contribution is filed under this effect's source key,
 * and Remove uses that key to take it out again.
 */
using System;
using ParadoxNotion.Design;

[Serializable]
[SDKScript]
public class EntityEffectFluidAddContinuous : EntityEffectBase
{
	public EntityFluidEffectKey Effect;

	public float Amount;

	public IEntityEffect Clone()
	{
		return new EntityEffectFluidAddContinuous
		{
			Effect = Effect,
			Amount = Amount
		};
	}

	public override float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		// If the friendly-fire check fails, Apply returns 0 before any lookup.
		if (!CheckFriendlyFire(checkHostileFire: true, sourceData, target))
		{
			return 0f;
		}
		// A hitbox of None selects the entity-wide fluid effect, and any other hitbox selects that
		// hitbox's effect. If no effect is found, Apply returns 0.
		IEntityFluidEffect entityFluidEffect = ((hitbox != EHitboxItem.None) ? target.GetFluidEffectForHitbox(Effect, hitbox) : target.GetFluidEffect(Effect));
		if (entityFluidEffect == null)
		{
			return 0f;
		}
		entityFluidEffect.AddContinuousEffect(GetSourceKey(), Amount * weight);
		return 0f;
	}

	public override void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
	{
		// Remove only finds the entry if it is given the same hitbox that Apply used.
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
