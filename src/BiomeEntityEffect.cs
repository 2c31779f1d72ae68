/*
 * An abstract biome component that holds an IEntityEffect, applies it to stats at a given
 * strength, and removes it.
 */
using UnityEngine;


[SDKScript]
public abstract class BiomeEntityEffect : IHurtBiomeComponent
{
    [ParadoxNotion.Design.AllowDerived]
    public IEntityEffect Effect;

    public abstract void Apply(EntityStats stats, float strength);
    public abstract void Remove(EntityStats stats);
}
