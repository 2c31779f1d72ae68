/*
 * Multiplies the outputs of all curves evaluated at the same input.
 */
using ParadoxNotion.Design;

[SDKScript(Full = true)]
[Name("Float/Reference Curve Multiplier")]
public class ValueMutatorFloatReferenceCurveMultiplier : IValueMutator<float>
{
    public ReferenceCurve[] Curves;

    public float Calculate(float sourceValue)
    {
        float inputValue = sourceValue;
        // Starting at 1 means an empty array, or one holding only nulls, returns 1.
        float output = 1.0f;
        for (int index = 0; index < Curves.Length; index++)
        {
            var referenceCurve = Curves[index];
            if (referenceCurve == null) continue;

            // Example: curves giving 2 and 0.5 yield 1.
            output *= referenceCurve.Calculate(inputValue);
        }

        return output;
    }
}
