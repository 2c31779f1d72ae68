/// <summary>
/// Values of GameModeTeamStructure.State (an int field, so these are int constants). A team is
/// Active while it has players and Idle otherwise; 0, the default, is Idle.
/// </summary>
public static class GameModeTeamState
{
	public const int Idle = 0;

	public const int Active = 1;
}
