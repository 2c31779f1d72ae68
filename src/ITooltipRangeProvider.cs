/// <summary>
/// Provides a range value for tooltips.
/// </summary>
public interface ITooltipRangeProvider
{
	float GetRange();
}
