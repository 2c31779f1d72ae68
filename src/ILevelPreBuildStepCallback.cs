// Token: 0x020004D7 RID: 1239
public interface ILevelPreBuildStepCallback
{
	// Token: 0x06001E7C RID: 7804
	void OnLevelPreBuildStep();
}
