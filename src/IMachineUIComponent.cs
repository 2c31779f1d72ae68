// Token: 0x020004DA RID: 1242
[SDKScript(Full = true)]
public interface IMachineUIComponent<in T> where T : IMachine
{
	// Token: 0x06001E8B RID: 7819
	void SetTarget(T target);

	// Token: 0x06001E8C RID: 7820
	void Clear();

	// Token: 0x06001E8D RID: 7821
	void Invalidated();
}
