/*
 * Produces a float from a curve over the source's rarity float plus a weighted random bonus,
 * optionally floored.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Float/Float By Rarity")]
[SDKScript]
public class MutatorGeneratorFloatByRarity : IMutatorGenerator<float>
{
    public float RandomMultiplier;
    public bool RoundToInt;
    public AnimationCurve RarityBaseValue = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve RandomCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public float GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // The random bonus is RandomMultiplier × RandomCurve at a random 0–1 point × weight.
        float rndCurveOutput = RandomMultiplier * RandomCurve.Evaluate(random.Range(0, 1f)) * weight;
        var rarityFloat = source.GetRarityFloat();
        float output = RarityBaseValue.Evaluate(rarityFloat) + rndCurveOutput;
        if (RoundToInt)
        {
            // Flooring goes down, so 2.5 becomes 2 and -0.5 becomes -1.
            output = Mathf.FloorToInt(output);
        }

        return output;
    }
}
