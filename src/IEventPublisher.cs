// Token: 0x02000488 RID: 1160
[SDKScript]
public interface IEventPublisher
{
	// Token: 0x1400004C RID: 76
	// (add) Token: 0x06001D76 RID: 7542
	// (remove) Token: 0x06001D77 RID: 7543
	event EventPublished OnEventPublished;
}
