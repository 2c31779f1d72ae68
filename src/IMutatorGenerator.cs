/*
 * Pure generator of a T value from spawn source data, a random source and a weight defaulting to
 * 1.
 */
using JetBrains.Annotations;

[SDKScript(Full = true, ForceSerializable = true)]
public interface IMutatorGenerator<out T>
{
	[Pure]
	T GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight = 1f);
}
