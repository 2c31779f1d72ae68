// Token: 0x020004CF RID: 1231
public interface IItemNotifyImpact
{
	// Token: 0x06001E6A RID: 7786
	void NotifyImpact(ImpactDataContext context);
}
