/// <summary>
/// Network recipients for a message: the server, the owner or a proxy.
/// </summary>
public enum ENetworkTarget
{
    Server = 0,
    Owner = 1,
    Proxy = 2,
}
