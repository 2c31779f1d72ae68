/// <summary>
/// Called with the player session when a player spawns.
/// </summary>
[SDKScript]
public interface IPlayerSpawnedCallback
{
	void OnPlayerSpawned(PlayerSession session);
}
