/// <summary>
/// Ten connection and session states, from None at 0 through ClientPlaying at 9.
/// </summary>
public enum EGameState
{
	None,
	Ready,
	Connecting,
	Connected,
	Disconnecting,
	Hosting,
	ClientPending,
	ClientReady,
	EACInit,
	ClientPlaying
}
