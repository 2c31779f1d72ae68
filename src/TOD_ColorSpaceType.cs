/// <summary>
/// Colour space: automatic, linear or gamma.
/// </summary>
public enum TOD_ColorSpaceType
{
	Auto,
	Linear,
	Gamma
}
