/// <summary>
/// Machine with power state, an invalidation handler, storage, stats, and server and client
/// usables.
/// </summary>
[SDKScript]
public interface IMachine
{
	bool Powered { get; set; }

	VoidEventHandler Invalidated { get; set; }

	Inventory Storage { get; }

	EntityStats Stats { get; }

	IUsable Usable { get; }

	IUsableClient UsableClient { get; }

	void TogglePoweredClient();
}
