/// <summary>
/// State of a town event, sent to clients as an int in the UpdateState RPC. Wait to NoOne are the
/// control-point event's states; the LootFrenzy values are the loot frenzy event's.
/// </summary>
public enum TownEventState
{
	/// <summary>
	/// Waiting for the event to start.
	/// </summary>
	Wait = 0,
	/// <summary>
	/// One player holds the point and is capturing it.
	/// </summary>
	AtPoint = 1,
	/// <summary>
	/// More than one player is at the point.
	/// </summary>
	Contested = 2,
	/// <summary>
	/// Nobody is at the point.
	/// </summary>
	NoOne = 3,
	LootFrenzyBeforeStart = 4,
	LootFrenzyRunning = 5,
}
