/// <summary>
/// Values start at 1: None is 1 and DynamicObjects is 2, so 0 names no member.
/// </summary>
public enum EEntityGroups
{
	None = 1,
	DynamicObjects
}
