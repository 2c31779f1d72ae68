/// <summary>
/// Receives a PreDisable call.
/// </summary>
public interface INotifyBeforeDisabled
{
	void PreDisable();
}
