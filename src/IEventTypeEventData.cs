/// <summary>
/// Event data whose EEntityEventType can be both read and reassigned.
/// </summary>
public interface IEventTypeEventData
{
	// Token: 0x1700033B RID: 827
	// (get) Token: 0x06001D79 RID: 7545
	// (set) Token: 0x06001D7A RID: 7546
	EEntityEventType EventType { get; set; }
}
