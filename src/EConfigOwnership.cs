/// <summary>
/// Ownership enum with a single member, Server, whose value is 0.
/// </summary>
public enum EConfigOwnership
{
	Server
}
