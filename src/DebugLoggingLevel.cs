/// <summary>
/// Three logging levels in the order High, Low, None, valued 0 to 2.
/// </summary>
public enum DebugLoggingLevel
{
	High,
	Low,
	None
}
