/*
 * Produces a float from a level-based base curve plus a random bonus, with the total scaled by
 * TotalMutliplier.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Float/Float By Level")]
public class MutatorGeneratorFloatByLevel : IMutatorGenerator<float>
{
    public float RandomMultiplier;
    public AnimationCurve LevelBaseValue = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve RandomCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public float TotalMutliplier = 1.0f;

    public float GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // Weight scales only the random part.
        float rndCurveOutput = RandomMultiplier * RandomCurve.Evaluate(random.Range(0, 1f)) * weight;
        var level = source.Level;
        // Example: base 2 at this level, RandomMultiplier 3, curve output 0.5 and weight 1 give (2
        // + 1.5) × 1 = 3.5.
        return (LevelBaseValue.Evaluate(level) + rndCurveOutput) * TotalMutliplier;
    }
}
