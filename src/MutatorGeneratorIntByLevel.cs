/*
 * Produces an int from a level-based base curve plus a weighted random bonus.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Int/Int By Level")]
public class MutatorGeneratorIntByLevel : IMutatorGenerator<int>
{
    public float RandomMultiplier;
    public AnimationCurve LevelBaseValue = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve RandomCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public int GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        float rndCurveOutput = RandomMultiplier * RandomCurve.Evaluate(random.Range(0, 1f)) * weight;
        // The cast truncates toward zero, so 2.7 becomes 2 and -1.5 becomes -1.
        return (int) (LevelBaseValue.Evaluate(source.Level) + rndCurveOutput);
    }
}
