/// <summary>
/// UI component targeted at a machine of type T, with Clear and Invalidated calls.
/// </summary>
[SDKScript(Full = true)]
public interface IMachineUIComponent<in T> where T : IMachine
{
	void SetTarget(T target);

	void Clear();

	void Invalidated();
}
