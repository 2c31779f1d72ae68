/// <summary>
/// Mesh quality levels from low to high.
/// </summary>
public enum TOD_MeshQualityType
{
	Low,
	Medium,
	High
}
