/// <summary>
/// Object that can be reset.
/// </summary>
public interface IResetable
{
	void Reset();
}
