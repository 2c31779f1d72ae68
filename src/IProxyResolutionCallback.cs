// Token: 0x02000505 RID: 1285
[SDKScript]
public interface IProxyResolutionCallback
{
	// Token: 0x06001EE3 RID: 7907
	void ResolveProxyReferences();
}
