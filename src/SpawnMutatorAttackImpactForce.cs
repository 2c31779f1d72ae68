/*
 * Mutator that sets a melee attack behaviour's impact force multiplier from a generated value,
 * replacing any earlier multiplier. A missing generator is skipped silently, while a missing
 * MeleeCreatureAttackBehavior is logged as an error.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("AI/Attack Impact Force Vector")]
public class SpawnMutatorAttackImpactForce : SpawnMutatorBase
{
    public IMutatorGenerator<float> Value;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom seed)
    {
        if (Value == null)
        {
            return;
        }

        float finalValue = Value.GenerateValue(sourceData, seed, 1.0f);

        MeleeCreatureAttackBehavior mcab = go.GetComponent<MeleeCreatureAttackBehavior>();
        if (mcab == null)
        {
            Debug.LogError("No MeleeCreatureAttackBehavior found on " + go.name, go);
            return;
        }
        mcab.ImpactForceMultiplier = finalValue;
    }

}
