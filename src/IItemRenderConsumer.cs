/// <summary>
/// Item render consumer giving its component source and the render width and height.
/// </summary>
[SDKScript]
public interface IItemRenderConsumer
{
	IItemComponentObject GetComponentSource();

	int GetItemRenderWidth();

	int GetItemRenderHeight();
}
