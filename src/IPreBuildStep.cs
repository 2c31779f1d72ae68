// Token: 0x02000502 RID: 1282
public interface IPreBuildStep
{
	// Token: 0x06001ED9 RID: 7897
	void OnPrebuild();

	// Token: 0x06001EDA RID: 7898
	void OnPostPrebuild();
}
