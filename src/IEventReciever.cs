/// <summary>
/// Receives entity events as EntityEventData through one HandleEvent method.
/// </summary>
[SDKScript]
public interface IEventReciever
{
	void HandleEvent(EntityEventData data);
}
