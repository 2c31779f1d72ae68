/// <summary>
/// Exposes a read-only name key string.
/// </summary>
public interface INameKeyProvider
{
	string NameKey { get; }
}
