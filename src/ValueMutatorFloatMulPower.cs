/*
 * Computes (input × PreMultiplier) raised to Exponent, then × PostMultiplier.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript(Full = true)]
[Name("Float/Mul + Power")]
public class ValueMutatorFloatMulPower : IValueMutator<float>
{
	public float PreMultiplier = 1;

	public float PostMultiplier = 1;
	
	public float Exponent = 1;

    public float Calculate(float sourceValue)
    {
        sourceValue *= PreMultiplier;
        // Pow is skipped when Exponent is about 1. Example: input 2, PreMultiplier 3, Exponent 2,
        // PostMultiplier 0.5 gives 36 × 0.5 = 18.
        if (!Mathf.Approximately(Exponent, 1f))
            sourceValue = Mathf.Pow(sourceValue, Exponent);

        sourceValue *= PostMultiplier;
        return sourceValue;
    }
}
