/*
 * Passes the input to the assigned ReferenceCurve, which must be set.
 */
using ParadoxNotion.Design;

[Name("Float/Reference Curve Object")]
[SDKScript(Full = true)]
public class ValueMutatorFloatReferenceCurve : IValueMutator<float>
{
    public ReferenceCurve Curve;

    public float Calculate(float sourceValue)
    {
        return Curve.Calculate(sourceValue);
    }
}
