// Token: 0x02000475 RID: 1141
[SDKScript]
public interface IEquipEventHandler
{
	// Token: 0x06001CEE RID: 7406
	void HandleEvent(EquipEventData data);

	// Token: 0x06001CEF RID: 7407
	void WarmEvent(EquipEventData data);
}
