// Token: 0x020004D1 RID: 1233
[SDKScript]
public interface IItemRenderConsumer
{
	// Token: 0x06001E6E RID: 7790
	IItemComponentObject GetComponentSource();

	// Token: 0x06001E6F RID: 7791
	int GetItemRenderWidth();

	// Token: 0x06001E70 RID: 7792
	int GetItemRenderHeight();
}
