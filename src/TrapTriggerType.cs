/// <summary>
/// Whether a trap triggers on enter or exit.
/// </summary>
public enum TrapTriggerType
{
	Enter,
	Exit
}
