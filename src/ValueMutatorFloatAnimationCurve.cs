/*
 * Maps the input value through an AnimationCurve. The default line from (0, 0) to (100, 100)
 * returns inputs in that range unchanged.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Float/Animation Curve")]
[SDKScript(Full = true)]
public class ValueMutatorFloatAnimationCurve : IValueMutator<float>
{
    public AnimationCurve Curve = AnimationCurve.Linear(0, 0, 100, 100);

    public float Calculate(float sourceValue)
    {
        return Curve.Evaluate(sourceValue);
    }
}
