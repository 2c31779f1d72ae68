#region "Imports"

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Assertions;
using System;

using ParadoxNotion.Design;

#endregion

/// <summary>
/// Full fluid effect with sign filters, min/max limits and an equilibrium mode using Amount2; an
/// override of the source data is set per instance rather than by a text key.
/// </summary>
[Serializable]
[SDKScript]
[AOTClone(TypeOverride = typeof(IEntityEffect), PublicOnly = true, RecursiveClone = true, DoCopy = false)]

public class EntityEffectFluid : IEntityEffect, IRefCounted
{

	#region "Members"

	// Passed into fluid system to specify how the values will be introduced into the stack of values.

	public EEntityEffectFluidModifierType		ModifierType;	// The modifier that define's ths effect's behaviour.

	// Used to identifty which fluid effect to apply to on the specified entity stat.

	public EntityFluidEffectKey					EffectType;		// The type of fluid effect the specified effect will be applied to.
	
	// Continuous/Impact

	public bool ApplyToFriendly = true;

	/// <summary>
	/// Multiplied by the caller's weight on apply; for example, an Amount of 10 and a weight of 0.5
	/// apply 5.
	/// </summary>
	public float								Amount;			// The amount of modification to the base level we will be applying.
	[HideInInspector]
	public float								Amount2;		// Amount2 is currently only used for Equalibrium EffectType

	/// <summary>
	/// NonSerialized fields reset to the field-initializer defaults on deserialization, not to the
	/// constructor values, so ApplyNegative and ApplyPositive become false and the min and max
	/// limits become 0.
	/// </summary>
	[NonSerialized]
	public bool									ApplyNegative;	// Allows variance in application to allow only negative effects.

	[NonSerialized]
	public bool									ApplyPositive;	// Allows variance in application to allow only positive effects.

	[NonSerialized]
	public bool									Compounding;	// Does this effect layer over and over, or is it just a single value application.
	
	[NonSerialized]
	public float								TargetMaxValue;	// What is the max value our effect is allowed to go to with this effect.
	
	[NonSerialized]
	public float								TargetMinValue;	// What is the min value our effect is allowed to go to with this effect.

	private object								_sourceKey;		// The key to identify this effect instance. It is used for removal.


	[NonSerialized]
	[HideInInspector]
	public EntityEffectSourceData				OveriddenSourceData;
	#endregion

	#region "Constructors"
	/// <summary>
	/// Defaults allow both signs and an unbounded range.
	/// </summary>
	public EntityEffectFluid()
	{
		this.EffectType = null;
		this.ModifierType = EEntityEffectFluidModifierType.AddValueWithMods;
		this.Amount = 0f;
		this.Amount2 = 0f;
		this.Compounding = false;
		this.ApplyPositive = true;
		this.ApplyNegative = true;
		this.TargetMaxValue = float.MaxValue;
		this.TargetMinValue = float.MinValue;
	}

	public EntityEffectFluid( EntityFluidEffectKey effectType, EEntityEffectFluidModifierType modifierType, float amount, float amount2 = 0, bool compounding = false, bool applyPositive = true, bool applyNegative = true, float minValue = float.MinValue, float maxValue = float.MaxValue )
	{
		this.EffectType = effectType;
		this.ModifierType = modifierType;
		this.Amount = amount;
		this.Amount2 = amount2;
		this.Compounding = compounding;
		this.ApplyPositive = applyPositive;
		this.ApplyNegative = applyNegative;
		this.TargetMaxValue = maxValue;
		this.TargetMinValue = minValue;
	}

	#endregion
	
	#region "Interface Implementation"
	
	/// <summary>
	/// Clone this instace of the effect.
	/// </summary>
	/// <returns>A clone of this effect instance.</returns>
	public virtual IEntityEffect Clone() { 
		EntityEffectFluid clone = new EntityEffectFluid();
		
		clone.ModifierType = this.ModifierType;
		clone.EffectType = this.EffectType;
		clone.Amount = this.Amount;
		clone.ApplyToFriendly = ApplyToFriendly;
		clone.Amount2 = this.Amount2;
		clone.ApplyNegative = this.ApplyNegative;
		clone.ApplyPositive = this.ApplyPositive;
		clone.Compounding = this.Compounding;
		clone.TargetMaxValue = this.TargetMaxValue;
		clone.TargetMinValue = this.TargetMinValue;
		// The override reference is shared rather than copied, and Apply writes Value into it, so
		// clones affect each other.
		clone.OveriddenSourceData = this.OveriddenSourceData;

		return clone;
	}

	public EntityEffectFluid OverrideSourceData(EntityEffectSourceData data)
	{
		OveriddenSourceData = data;

		return this;
	}

	public void SetAmount( float amount )
	{
		Amount = amount;
	}

	public void SetAmount2( float amount2 )
	{
		Amount2 = amount2;
	}

	public EEntityEffectFluidModifierType GetModifierType() { return ModifierType; }

	/// <summary>
	/// Applies the effect to the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect is to be applied to.</param>
	/// <returns>The total final effect persisted.</returns>
	public float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox=EHitboxItem.None, float weight=1f)
	{
		// sourceData is dereferenced here before the null check below, so callers must pass a
		// non-null value such as EntityEffectSourceData.None.
		if (!ApplyToFriendly && !Singleton<GameManager>.Instance.ServerConfig.FriendlyFire && sourceData.EntitySource != null && sourceData.EntitySource!=target.gameObject )
		{
			EntityReferenceCache targetCache = EntityReferenceCache.GetByTransform(target.transform);
			EntityReferenceCache sourceCache = EntityReferenceCache.GetByTransform(sourceData.EntitySource.transform);

			if (targetCache != null && sourceCache != null)
			{
				// Team 0 means no team, so TeamId 0 is never filtered.
				if (targetCache.PlayerStatManager.TeamId != 0 && targetCache.PlayerStatManager.TeamId == sourceCache.PlayerStatManager.TeamId) {
					return 0f;
				}
			}
		}

		IEntityFluidEffect fluidEffect = GetTargetEffect(target, hitbox);

		// The override is applied after the friendly-fire check, so that check uses the caller's
		// source and not the override.
		sourceData = OveriddenSourceData ?? sourceData;
		if (sourceData!=null)
			sourceData.Value = Amount;

		float retVal = 0f;
		if ( fluidEffect != null )
		{
			switch(ModifierType)
			{
				case EEntityEffectFluidModifierType.Continuous:
					fluidEffect.AddContinuousEffect(_sourceKey ?? this, Amount * weight);
					break;
				case EEntityEffectFluidModifierType.ImpactMultiplier:
					// The order of the limit arguments is min, then max.
					fluidEffect.AddImpactMultiplier(_sourceKey ?? this, Amount * weight, Compounding, ApplyNegative, ApplyPositive, TargetMinValue, TargetMaxValue);
					break;
				case EEntityEffectFluidModifierType.ImpactOffset:
					fluidEffect.AddImpactOffset(_sourceKey ?? this, Amount * weight);
					break;
				case EEntityEffectFluidModifierType.AddValuePure:
					retVal = fluidEffect.AddValue(Amount * weight, sourceData, false, false);
					break;
				case EEntityEffectFluidModifierType.AddValueWithMods:
					retVal =  fluidEffect.AddValue(Amount * weight, sourceData, true, true);
					break;
				case EEntityEffectFluidModifierType.SetValuePure:
					// Each Apply pushes once, so Remove must run once per Apply to keep the value
					// stack balanced.
					fluidEffect.PushValue();
					fluidEffect.SetValue(Amount * weight, null);
					break;
				case EEntityEffectFluidModifierType.Equalibrium:
					// Amount2 is passed without the weight.
					fluidEffect.AddEqualibrium(_sourceKey ?? this, Amount * weight, Amount2);
					break;
			}
		}
		
		return retVal;
	}

	/// <summary>
	/// Per-hitbox lookup is used only for the add-value modifiers, falling back to the whole-entity
	/// effect when the hitbox has none.
	/// </summary>
	private IEntityFluidEffect GetTargetEffect(EntityStats target, EHitboxItem hitbox)
	{
		if (hitbox == EHitboxItem.None || ModifierType != EEntityEffectFluidModifierType.AddValuePure && ModifierType != EEntityEffectFluidModifierType.AddValueWithMods)
		{
			return target.GetFluidEffect(EffectType);
		}
		return target.GetFluidEffectForHitbox(EffectType, hitbox) ?? target.GetFluidEffect(EffectType);
	}

	/// <summary>
	/// Removes the effect from the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect ie to be removed from.</param>
	public void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None )
	{
		IEntityFluidEffect fluidEffect = GetTargetEffect(target, hitbox);
		
		if ( fluidEffect != null )
		{
			switch(ModifierType)
			{
				case EEntityEffectFluidModifierType.Continuous:
					fluidEffect.RemoveContinuousEffect(_sourceKey ?? this);
					break;
				case EEntityEffectFluidModifierType.ImpactMultiplier:
					fluidEffect.RemoveImpactMultiplier(_sourceKey ?? this);
					break;
				case EEntityEffectFluidModifierType.ImpactOffset:
					fluidEffect.RemoveImpactOffset(_sourceKey ?? this);
					break;
				case EEntityEffectFluidModifierType.AddValuePure:
					fluidEffect.AddValue(-Amount, sourceData, false, false); // Amount assumed to be -ve already
					break;
				case EEntityEffectFluidModifierType.AddValueWithMods:
					// Undone with modifiers off and without the weight, so it only cancels exactly
					// when the weight is 1 and no modifiers changed the applied amount.
					fluidEffect.AddValue(-Amount, sourceData, false, false); // Amount assumed to be -ve already
					break;
				case EEntityEffectFluidModifierType.SetValuePure:
					fluidEffect.PopValue();
					break;
				case EEntityEffectFluidModifierType.Equalibrium:
					fluidEffect.RemoveEqualibrium(_sourceKey ?? this);
					break;
			}
		}
	}

	/// <summary>
	/// Set the source key to help identify the unique effect within the fluid effect. If a key isn't set, a reference to the entity effect instance will be used.
	/// </summary>
	public void SetSourceKey(object state) {
		_sourceKey = state;
	}
	
	public EntityFluidEffectKey GetEffectKey() {
		return EffectType;
	}

	/// <summary>
	/// Applies the effect to the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect is to be applied to.</param>
	/// <returns>The total final effect persisted.</returns>
	public float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		return Apply(target, EntityEffectSourceData.None, hitbox, weight);
	}

	/// <summary>
	/// Removes the effect from the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect ie to be removed from.</param>
	public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None )
	{
		Remove( target, EntityEffectSourceData.None, hitbox );
	}

	public float GetValue()
	{
		return Amount;
	}


	private int _refCount;

	public int Acquire()
	{
		++_refCount;

		return _refCount;
	}

	public bool Release()
	{
		--_refCount;

		return _refCount<=0;
	}

	#endregion
}
