// Token: 0x020004E6 RID: 1254
public interface INotifyBeforeDisabled
{
	// Token: 0x06001EB6 RID: 7862
	void PreDisable();
}
