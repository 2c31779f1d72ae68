/*
 * Describes an effect applied to and removed from EntityStats, optionally per hitbox and with
 * source data; it is reference counted through IRefCounted and keyed by an EntityFluidEffectKey.
 */
using JetBrains.Annotations;
using UnityEngine;

[AOTClone]
[SDKScript]
public interface IEntityEffect : IRefCounted
{
	float Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f);

	void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None);

	float Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f);

	void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None);

	void SetSourceKey(object state);

	EntityFluidEffectKey GetEffectKey();
}
