// Token: 0x02000489 RID: 1161
[SDKScript]
public interface IEventReciever
{
	// Token: 0x06001D78 RID: 7544
	void HandleEvent(EntityEventData data);
}
