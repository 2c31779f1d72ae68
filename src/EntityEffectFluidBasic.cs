#region "Imports"

using System;

using UnityEngine;

using UnityEngine.Networking;

#endregion

/// <summary>
/// Fluid effect without per-instance min/max limits or equilibrium; impact multipliers always allow
/// both signs over the full float range.
/// </summary>
[Serializable]
[SDKScript]
[AOTClone(TypeOverride=typeof(IEntityEffect), PublicOnly=true, RecursiveClone=true, DoCopy=false)]

public class EntityEffectFluidBasic : IEntityEffect, IRefCounted
{
	#region "Members"

	// Passed into fluid system to specify how the values will be introduced into the stack of values.

	public EEntityEffectFluidModifierType		ModifierType;	// The modifier that define's ths effect's behaviour.

	// Used to identifty which fluid effect to apply to on the specified entity stat.

	public EntityFluidEffectKey					EffectType;		// The type of fluid effect the specified effect will be applied to.
	
	// Common Vars.
	
	public float								Amount;			// The amount of modification to the base level we will be applying.

	/// <summary>
	/// Null until SetSourceKey is called; add and remove then key on this instance, so Apply and
	/// Remove must use the same instance or the same key.
	/// </summary>
	private object								_sourceKey;		// The key to identify this effect instance. It is used for removal.

	public bool ApplyToFriendly = true;
	// Continuous/Impact
	
	public bool									Compounding;	// Does this effect layer over and over, or is it just a single value application.
	
	[LocalizationKey]
	public string								OverrideSourceText = null;
	/// <summary>
	/// Latched on the first Apply that sees OverrideSourceText, so later edits to the text are not
	/// copied into the shared source data.
	/// </summary>
	private bool								OverridenSource = false;
	/// <summary>
	/// One instance is reused for every application and its Value is overwritten on each Apply, so
	/// it must not be kept as a per-hit record.
	/// </summary>
	private readonly EntityEffectSourceData		_overridenSourceData = new EntityEffectSourceData() {	HasLocation=false,
																										Hitbox=EHitboxItem.None,
																										Velocity=Vector3.zero,
																										Normal=Vector3.up};

	#endregion
	
	#region "Constructor"

	public EntityEffectFluidBasic ()
	{
		
	}
	
	#endregion

	#region "Interface Implementation"
	
	/// <summary>
	/// Clone this instace of the effect.
	/// </summary>
	/// <returns>A clone of this effect instance.</returns>
	public virtual IEntityEffect Clone() { 
		// The source key, ref count and override latch are not copied, so a clone keys its
		// modifiers on itself and starts with a ref count of zero.
		EntityEffectFluidBasic clone = new EntityEffectFluidBasic();
		
		clone.ModifierType = ModifierType;
		clone.EffectType = EffectType;
		clone.Amount = Amount;
		clone.ApplyToFriendly = ApplyToFriendly;
		clone.Compounding = Compounding;
		clone.OverrideSourceText = OverrideSourceText;
		
		return clone;
	}

	/// <summary>
	/// Applies the effect to the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect is to be applied to.</param>
	/// <returns>The total final effect persisted.</returns>
	public float Apply (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		// Once the override is latched, every caller's source data is replaced, including its
		// EntitySource, so the friendly-fire check below never runs for this effect.
		if ( !OverridenSource && !string.IsNullOrEmpty(OverrideSourceText) )
		{
			OverridenSource = true;
			_overridenSourceData.SourceDescriptionKey = OverrideSourceText;
		}

		if ( OverridenSource )
		{
			sourceData = _overridenSourceData;
		}

		// Team filtering only applies when the effect opts out of friendly targets, the server
		// disables friendly fire and the source is a different object.
		if(	!ApplyToFriendly &&
			!Singleton<GameManager>.Instance.ServerConfig.FriendlyFire &&
			sourceData.EntitySource != null &&
			sourceData.EntitySource!=target.gameObject)
		{
			EntityReferenceCache targetCache = EntityReferenceCache.GetByTransform(target.transform);
			EntityReferenceCache sourceCache = EntityReferenceCache.GetByTransform(sourceData.EntitySource.transform);

			if ( targetCache != null && sourceCache != null )
			{
				// Team 0 counts as no team, so entities with TeamId 0 are never protected.
				if( targetCache.PlayerStatManager.TeamId!=0 && targetCache.PlayerStatManager.TeamId == sourceCache.PlayerStatManager.TeamId )
				{
					return 0f;
				}
			}
		}

		IEntityFluidEffect fluidEffect = GetTargetEffect(target, hitbox);

		// Value records the unweighted Amount even though Amount * weight is applied.
		if (sourceData!=null)
			sourceData.Value = Amount;

		if ( fluidEffect != null )
		{
			switch(ModifierType)
			{
				case EEntityEffectFluidModifierType.Continuous:
					fluidEffect.AddContinuousEffect(_sourceKey ?? this, Amount * weight);
					break;
				case EEntityEffectFluidModifierType.ImpactMultiplier:
					fluidEffect.AddImpactMultiplier(_sourceKey ?? this, Amount * weight, Compounding, true, true, float.MinValue, float.MaxValue);
					break;
				case EEntityEffectFluidModifierType.ImpactOffset:
					fluidEffect.AddImpactOffset(_sourceKey ?? this, Amount * weight);
					break;
				case EEntityEffectFluidModifierType.AddValuePure:
					// Only the add-value modifiers return a value; every other case falls through
					// to 0.
					return fluidEffect.AddValue(Amount * weight, sourceData, false, false);
				case EEntityEffectFluidModifierType.AddValueWithMods:
					return fluidEffect.AddValue(Amount * weight, sourceData, true, true);
				case EEntityEffectFluidModifierType.SetValuePure:
					// The previous value is pushed so Remove can restore it with PopValue; each
					// Apply needs exactly one matching Remove.
					fluidEffect.PushValue();
					fluidEffect.SetValue(Amount * weight, null);
					break;
			}
		}
		
		return 0f;
	}


	/// <summary>
	/// Only the add-value modifiers go per hitbox, falling back to the whole-entity effect when the
	/// hitbox has none; all other modifiers always act on the whole-entity effect.
	/// </summary>
	private IEntityFluidEffect GetTargetEffect(EntityStats target, EHitboxItem hitbox)
	{
		if ( hitbox == EHitboxItem.None || ModifierType != EEntityEffectFluidModifierType.AddValuePure && ModifierType != EEntityEffectFluidModifierType.AddValueWithMods )
		{
			return target.GetFluidEffect(EffectType);
		}
		return target.GetFluidEffectForHitbox(EffectType, hitbox) ?? target.GetFluidEffect(EffectType);
	}

	/// <summary>
	/// Removes the effect from the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect ie to be removed from.</param>
	public void Remove (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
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
					// Removal negates the unweighted Amount with modifiers disabled, so a weight
					// other than 1 or the modifiers applied by AddValueWithMods are not undone.
					fluidEffect.AddValue(-Amount, sourceData, false, false); // Amount assumed to be -ve already
					break;
				case EEntityEffectFluidModifierType.AddValueWithMods:
					fluidEffect.AddValue(-Amount, sourceData, false, false); // Amount assumed to be -ve already
					break;
				case EEntityEffectFluidModifierType.SetValuePure:
					fluidEffect.PopValue();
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
	public float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f) {
		return Apply(target, EntityEffectSourceData.None, hitbox, weight);
	}
	
	/// <summary>
	/// Removes the effect from the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect ie to be removed from.</param>
	public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None) {
		Remove(target, EntityEffectSourceData.None, hitbox);
	}
	
	public float GetValue() {
		return Amount;
	}

	private int _refCount;

	/// <summary>
	/// Release returns true once the count drops to zero or below; an unbalanced Release still
	/// reports true.
	/// </summary>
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
