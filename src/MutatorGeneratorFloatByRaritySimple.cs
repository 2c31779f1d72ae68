/*
 * Returns a curve over the source's rarity float times CurveMultiplier, optionally floored. It
 * makes no random draw and ignores weight.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Float/Float By Rarity (Simple)")]
public class MutatorGeneratorFloatByRaritySimple : IMutatorGenerator<float>
{
    public bool RoundToInt;
    public AnimationCurve RarityBaseValue = AnimationCurve.Linear(0, 0, 1, 1);
    public float CurveMultiplier = 1f;

    public float GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        var rarityFloat = source.GetRarityFloat();
        // Example: curve output 0.6 with CurveMultiplier 5 gives 3. With RoundToInt, 3.9 would
        // become 3.
        float output = (RarityBaseValue.Evaluate(rarityFloat) * CurveMultiplier);
        if (RoundToInt)
        {
            output = Mathf.FloorToInt(output);
        }

        return output;
    }
}
