/// <summary>
/// Exposes an OnEventPublished event of delegate type EventPublished.
/// </summary>
[SDKScript]
public interface IEventPublisher
{
	event EventPublished OnEventPublished;
}
