/// <summary>
/// Event data carrying a read-write EEntityEventType.
/// </summary>
public interface IEventTypeEventData
{
	EEntityEventType EventType { get; set; }
}
