/// <summary>
/// Categories an AIIMessage reports: moving, damaged, experience and attacking, valued 0 to 3.
/// </summary>
public enum EAIIMessageType
{
	Moving,
	Damaged,
	Experience,
	Attacking
}
