/// <summary>
/// Called with the player session when a player connects.
/// </summary>
[SDKScript]
public interface IPlayerConnectedCallback
{
	void OnPlayerConnect(PlayerSession session);
}
