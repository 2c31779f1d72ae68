using JetBrains.Annotations;

// Token: 0x020004E2 RID: 1250
[SDKScript(Full = true, ForceSerializable = true)]
public interface IMutatorGenerator<out T>
{
	// Token: 0x06001EB1 RID: 7857
	[Pure]
	T GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight = 1f);
}
