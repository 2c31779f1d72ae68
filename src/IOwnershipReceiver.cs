/// <summary>
/// Receives the PlayerIdentity that owns it.
/// </summary>
public interface IOwnershipReceiver
{
	void SetOwner(PlayerIdentity owner);
}
