/// <summary>
/// Resolves proxy references when asked.
/// </summary>
[SDKScript]
public interface IProxyResolutionCallback
{
	void ResolveProxyReferences();
}
