// Token: 0x020004C0 RID: 1216
[SDKScript]
public interface IItemComponentNameProvider
{
	// Token: 0x06001E47 RID: 7751
	string GetNameKey(IItemComponentObject item);
}
