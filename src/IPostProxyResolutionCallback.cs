/// <summary>
/// Called after proxy references are resolved.
/// </summary>
[SDKScript]
public interface IPostProxyResolutionCallback
{
	void OnPostProxyResolution();
}
