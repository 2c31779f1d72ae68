/// <summary>
/// Task event execution scopes: predicted on server and owner, predicted on server, owner and
/// proxy, or serialized to all three.
/// </summary>
public enum ETaskEventExecutionScope
{
    ServerOwnerPredicted = 0,
    ServerOwnerProxyPredicted = 1,
    ServerOwnerProxySerialized = 2,
}
