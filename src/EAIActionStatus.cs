/// <summary>
/// Action outcome states: still running, completed, or impossible, valued 0 to 2.
/// </summary>
public enum EAIActionStatus
{
	Running,
	Completed,
	Impossible
}
