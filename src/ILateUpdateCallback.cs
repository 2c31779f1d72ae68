/// <summary>
/// Object that receives a fired late update call.
/// </summary>
[SDKScript]
public interface ILateUpdateCallback
{
	void FireLateUpdate();
}
