/// <summary>
/// Colour output, raw or dithered.
/// </summary>
public enum TOD_ColorOutputType
{
	Raw,
	Dithered
}
