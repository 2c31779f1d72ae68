/*
 * Returns Value scaled by weight: Value 10 with weight 0.5 gives 5. The source and random source
 * are unused.
 */
using ParadoxNotion.Design;

[SDKScript]
[Name("Float/Float")]
public class MutatorGeneratorFloat : IMutatorGenerator<float>
{
    public float Value;
    
    public float GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        return Value * weight;
    }
}
