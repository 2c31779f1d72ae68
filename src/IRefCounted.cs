/// <summary>
/// Reference counting: Acquire returns an int and Release returns a bool.
/// </summary>
public interface IRefCounted
{
	int Acquire();

	bool Release();
}
