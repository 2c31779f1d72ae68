/// <summary>
/// Provides a name key for a given item component object.
/// </summary>
[SDKScript]
public interface IItemComponentNameProvider
{
	string GetNameKey(IItemComponentObject item);
}
