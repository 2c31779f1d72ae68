/// <summary>
/// Provides a shot power value for tooltips.
/// </summary>
public interface ITooltipShotpowerProvider
{
	float GetShotPower();
}
