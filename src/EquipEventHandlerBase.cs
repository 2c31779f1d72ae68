/// <summary>
/// Base for equip-event handlers whose hooks do nothing by default; WarmEvent stores the event data
/// in EventData before it calls OnWarmEvent.
/// </summary>
public class EquipEventHandlerBase : IEquipEventHandler
{
	protected EquipEventData EventData;

	public virtual void HandleEvent(EquipEventData data)
	{
	}

	public void WarmEvent(EquipEventData data)
	{
		EventData = data;
		OnWarmEvent(data);
	}

	public virtual void OnWarmEvent(EquipEventData data)
	{
	}
}
