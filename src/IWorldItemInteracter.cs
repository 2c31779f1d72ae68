/// <summary>
/// Exposes the owner identity of a world item interacter.
/// </summary>
public interface IWorldItemInteracter
{
	PlayerIdentity OwnerIdentity { get; }
}
