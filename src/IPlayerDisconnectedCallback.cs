/// <summary>
/// Called with the player session when a player disconnects.
/// </summary>
[SDKScript]
public interface IPlayerDisconnectedCallback
{
	void OnPlayerDisconnect(PlayerSession session);
}
