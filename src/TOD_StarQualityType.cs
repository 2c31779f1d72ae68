/// <summary>
/// Star quality levels from low to high.
/// </summary>
public enum TOD_StarQualityType
{
	Low,
	Medium,
	High
}
