// Token: 0x020004E3 RID: 1251
[SDKScript(Full = true)]
public interface IMutatorMask
{
	// Token: 0x06001EB2 RID: 7858
	bool SatisfiedBy(SpawnEventSourceData sourceData, HurtRandom random);
}
