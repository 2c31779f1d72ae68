/*
 * Adds one binary effect to a target's stats when applied and removes it when removed, and keeps a
 * plain reference count for shared use. Both Apply overloads return 0.
 */
using System;
using ParadoxNotion.Design;

[Serializable]
[AOTClone(TypeOverride = typeof(IEntityEffect), PublicOnly = true, RecursiveClone = true, DoCopy = false)]
[SDKScript]
public class EntityEffectAddBinaryEffect : IEntityEffect, IRefCounted
{
	[AllowDerived]
	public EntityBinaryEffect Effect;

	private int _refCount;

	/// <summary>
	/// The -1 default is passed unchanged to AddBinaryEffect as the expiry time.
	/// </summary>
	public float ExpireTime = -1f;

	public EntityEffectAddBinaryEffect()
	{
	}

	public EntityEffectAddBinaryEffect(EntityBinaryEffect effect)
	{
		Effect = effect;
	}

	/// <summary>
	/// The clone shares the same Effect instance and starts its reference count at zero.
	/// </summary>
	public virtual IEntityEffect Clone()
	{
		return new EntityEffectAddBinaryEffect
		{
			Effect = Effect,
			ExpireTime = ExpireTime
		};
	}

	public float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		target.AddBinaryEffect(Effect, ExpireTime, float.MaxValue);
		return 0f;
	}

	public void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
	{
		target.RemoveBinaryEffect(Effect);
	}

	public void SetSourceKey(object state)
	{
	}

	public EntityFluidEffectKey GetEffectKey()
	{
		return null;
	}

	public float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f)
	{
		// Any weight below 1 removes the effect, so a weight of 0.5 removes it and a weight of 1
		// adds it.
		if (weight < 1f)
		{
			Remove(target);
			return 0f;
		}
		Apply(target, EntityEffectSourceData.None, hitbox);
		return 0f;
	}

	public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None)
	{
		Remove(target, EntityEffectSourceData.None, hitbox);
	}

	public int Acquire()
	{
		_refCount++;
		return _refCount;
	}

	public bool Release()
	{
		_refCount--;
		// Returns true once the count falls to zero or below, for example after one Acquire
		// followed by one Release.
		return _refCount <= 0;
	}
}
