/// <summary>
/// Values of GameModePlayerData.State (an int field, so these are int constants). 0, the default
/// of new player data, is Idle.
/// </summary>
public static class GameModePlayerState
{
	public const int Idle = 0;

	/// <summary>
	/// Dead and waiting for RespawnAtTime.
	/// </summary>
	public const int Respawning = 1;
}
