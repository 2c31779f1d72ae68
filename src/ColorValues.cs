/// <summary>
/// Colour channels R, G, B, A followed by the HSV components Hue, Saturation and Value.
/// </summary>
public enum ColorValues
{
	R,
	G,
	B,
	A,
	Hue,
	Saturation,
	Value
}
