// Token: 0x0200049F RID: 1183
[SDKScript]
public interface IHurtBiomeClientEffect
{
	// Token: 0x06001DCD RID: 7629
	void SetWeight(float weight);
}
