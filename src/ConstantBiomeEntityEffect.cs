/*
 * Applies and removes the base Effect at the biome weight, with no hitbox item.
 */
using UnityEngine;
using System.Collections.Generic;
using ParadoxNotion.Design;

[Name("Entity Effects/Constant")]
public class ConstantBiomeEntityEffect : BiomeEntityEffect
{
	public override void Apply(EntityStats stats, float strength)
	{
		Effect.Apply(stats, EHitboxItem.None, strength);
	}

	public override void Remove(EntityStats stats)
	{
		Effect.Remove(stats, EHitboxItem.None);
	}
}
