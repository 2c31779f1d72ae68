/// <summary>
/// Declares an empty class that has no members or behavior of its own.
/// </summary>
public class CVar
{
}
