/*
 * Mutator that draws a value from the generator Value for this spawn and registers it, keyed by
 * this mutator, as an impact multiplier on the fluid effect for stat Key. A missing generator or
 * EntityStats is skipped silently; a missing fluid effect logs a warning.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("Stats/Add Impact Multiplier")]
public class SpawnMutatorAddImpactMultiplier : SpawnMutatorStatSetter
{
    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
    {
        if (Value == null)
        {
            return;
        }

        float finalValue = Value.GenerateValue(sourceData, seed, 1.0f);

        var stats = go.GetComponent<EntityStats>();
        if (stats == null)
        {
            return;
        }
        var fluid = stats.GetFluidEffect(Key);
        if (fluid == null)
        {
            Debug.LogWarning(string.Format("Stat {0} was missing or not standard on {1}", Key, go.name), go);
            return;
        }

        fluid.AddImpactMultiplier(this, finalValue);
    }
}
