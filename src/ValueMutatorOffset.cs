/*
 * Adds Offset to the input: 5 with Offset -2 gives 3.
 */
using ParadoxNotion.Design;

[SDKScript(Full = true)]
[Name("Float/Offset")]
public class ValueMutatorOffset : IValueMutator<float>
{
    public float Offset;

    public float Calculate(float sourceValue)
    {
        sourceValue += Offset;
        return sourceValue;
    }
}
