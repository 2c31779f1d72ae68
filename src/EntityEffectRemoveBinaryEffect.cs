#region "Imports"

using System;

using UnityEngine;

using ParadoxNotion.Design;

#endregion

/// <summary>
/// One-shot effect: Apply strips a binary effect from the target, and Remove does nothing but log a
/// warning.
/// </summary>
[Serializable]
[SDKScript]
[AOTClone(TypeOverride=typeof(IEntityEffect), PublicOnly=true, RecursiveClone=true, DoCopy=false)]

public class EntityEffectRemoveBinaryEffect : IEntityEffect, IRefCounted
{
	#region "Members"
	
	[ForceObjectField]
	[AllowDerived]
	public EntityBinaryEffect Effect;
	
	#endregion
	
	#region "Constructors"
	public EntityEffectRemoveBinaryEffect()
	{
		
	}
	public EntityEffectRemoveBinaryEffect( EntityBinaryEffect effect )
	{
		this.Effect = effect;
	}
	
	#endregion
	
	#region "Interface Implementation"
	
	/// <summary>
	/// Clone this instace of the effect.
	/// </summary>
	/// <returns>A clone of this effect instance.</returns>
	public virtual IEntityEffect Clone() { 
		EntityEffectRemoveBinaryEffect clone = new EntityEffectRemoveBinaryEffect();
		// The binary effect reference is shared, not cloned.
		clone.Effect = this.Effect;
		return clone;
	}
	
	/// <summary>
	/// Applies the effect to the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect is to be applied to.</param>
	/// <returns>The total final effect persisted.</returns>
	public float Apply (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		// Ignores hitbox, weight and source; the return value is always 0.
		target.RemoveBinaryEffect(this.Effect);
		
		return 0f;
	}
	
	
	/// <summary>
	/// Removes the effect from the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect ie to be removed from.</param>
	public void Remove (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None )
	{
		// A removed binary effect is not restored.
		Debug.LogWarning("Removing this is meaningless");
	}
	
	/// <summary>
	/// Set the source key to help identify the unique effect within the fluid effect. If a key isn't set, a reference to the entity effect instance will be used.
	/// </summary>
	public void SetSourceKey(object state) {
		// Not Required
	}
	
	public EntityFluidEffectKey GetEffectKey() {
		// A null key means this effect targets no fluid stat.
		return null;
	}
	
	
	/// <summary>
	/// Applies the effect to the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect is to be applied to.</param>
	/// <returns>The total final effect persisted.</returns>
	public float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f) {
		// The weight is dropped and 1 is passed instead.
		Apply(target, EntityEffectSourceData.None, hitbox, 1);
		return 0f;
	}
	
	/// <summary>
	/// Removes the effect from the target specified.
	/// </summary>
	/// <param name="target">The entity stats the effect ie to be removed from.</param>
	public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None) {
		Remove(target, EntityEffectSourceData.None, hitbox);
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
