/// <summary>
/// Sky shading computed per vertex or per pixel.
/// </summary>
public enum TOD_SkyQualityType
{
	PerVertex,
	PerPixel
}
