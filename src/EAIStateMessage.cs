/// <summary>
/// Three state values, Alerted, Eating and Idle, numbered 0 to 2.
/// </summary>
public enum EAIStateMessage
{
	Alerted,
	Eating,
	Idle
}
