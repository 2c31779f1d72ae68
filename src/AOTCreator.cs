/// <summary>
/// Contract for a single method that generates and returns a string.
/// </summary>
public interface AOTCreator
{
	string Generate();
}
