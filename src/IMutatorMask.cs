/// <summary>
/// Tests whether spawn source data, with a random source, satisfies a mutator condition.
/// </summary>
[SDKScript(Full = true)]
public interface IMutatorMask
{
	bool SatisfiedBy(SpawnEventSourceData sourceData, HurtRandom random);
}
