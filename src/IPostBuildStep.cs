// Token: 0x02000500 RID: 1280
public interface IPostBuildStep
{
	// Token: 0x06001ED9 RID: 7897
	void OnPostbuild();

	// Token: 0x06001EDA RID: 7898
	void OnPostPostbuild();
}
