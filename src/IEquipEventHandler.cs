/// <summary>
/// Handles equip events, with a separate warm call taking the same EquipEventData.
/// </summary>
[SDKScript]
public interface IEquipEventHandler
{
	void HandleEvent(EquipEventData data);

	void WarmEvent(EquipEventData data);
}
