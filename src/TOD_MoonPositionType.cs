/// <summary>
/// Moon placement, opposite the sun or realistic.
/// </summary>
public enum TOD_MoonPositionType
{
	OppositeToSun,
	Realistic
}
