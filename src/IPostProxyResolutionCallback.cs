// Token: 0x02000501 RID: 1281
[SDKScript]
public interface IPostProxyResolutionCallback
{
	// Token: 0x06001EDA RID: 7898
	void OnPostProxyResolution();
}
