/// <summary>
/// Four icon quality levels, from Ultra at 0 down to Low at 3.
/// </summary>
public enum EIconQuality
{
	Ultra,
	High,
	Medium,
	Low
}
