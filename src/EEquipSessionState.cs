/// <summary>
/// Six equip session states, from None at 0 through Teardown at 5.
/// </summary>
public enum EEquipSessionState
{
	None,
	PendingInit,
	Initializing,
	RunningIdle,
	InUpdate,
	Teardown
}
