/// <summary>
/// Reflection modes, none or cubemap.
/// </summary>
public enum TOD_ReflectionType
{
	None,
	Cubemap
}
