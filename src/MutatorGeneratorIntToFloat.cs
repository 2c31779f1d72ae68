/*
 * Passes its arguments to an int generator and returns that result as a float.
 */
using ParadoxNotion.Design;

[SDKScript]
[Name("Float/IntToFloat")]
public class MutatorGeneratorIntToFloat : IMutatorGenerator<float>
{
    public IMutatorGenerator<int> IntGenerator;
    
    public float GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // Requires IntGenerator to be assigned, since the call is made on it directly.
        return IntGenerator.GenerateValue(source, random, weight);
    }
}
