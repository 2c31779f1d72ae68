/// <summary>
/// Fog modes: none, colour or directional.
/// </summary>
public enum TOD_FogType
{
	None,
	Color,
	Directional
}
