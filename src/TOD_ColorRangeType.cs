/// <summary>
/// Colour range: automatic, HDR or LDR.
/// </summary>
public enum TOD_ColorRangeType
{
	Auto,
	HDR,
	LDR
}
