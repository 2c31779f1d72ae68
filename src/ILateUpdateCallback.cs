// Token: 0x020004D6 RID: 1238
[SDKScript]
public interface ILateUpdateCallback
{
	// Token: 0x06001E7A RID: 7802
	void FireLateUpdate();
}
