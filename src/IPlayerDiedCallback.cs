/// <summary>
/// Called with the entity reference cache of a player who died.
/// </summary>
[SDKScript]
public interface IPlayerDiedCallback
{
	void OnPlayerDied(EntityReferenceCache cache);
}
