/// <summary>
/// Ambient light source types: none, colour, gradient or spherical.
/// </summary>
public enum TOD_AmbientType
{
	None,
	Color,
	Gradient,
	Spherical
}
