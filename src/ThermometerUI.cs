/*
 * Reads the focused player's maximum, minimum and surrounding temperature stats, writes each as a
 * whole-number degree label, and places a slider between the two limits. SlowUpdate returns 1 when
 * there is no focused player or entity cache, 3 when the three truncated values equal the ones
 * last drawn, and 30 after a redraw.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThermometerUI : SlowUpdater
{
	public Slider Thermometer;
	public Text MaximumLabel;
	public Text MinimumLabel;
	public Text CurrentTemperatureLabel;

	/// <summary>
	/// These start at zero, so a first reading where all three values are zero counts as unchanged
	/// and nothing is drawn.
	/// </summary>
	private int _oldMax;
	private int _oldMin;
	private int _oldCurrent;

	public override float SlowUpdate(float tickSizes)
	{
		var player = GameManager.Instance.FocusedPlayer;
		if (player == null) return 1f;

		var ent = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(player.transform);
		if (ent == null)
		{
			Debug.LogError("Couldn't find entity reference cache for focused player, this shouldn't ever happen!");
			return 1f;
		}

		// The int casts truncate toward zero, so 37.9 becomes 37 and -0.5 becomes 0, and a change
		// within the same whole degree triggers no redraw.
		int maxTemp = (int)ent.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.MaximumPlayerTemperature).GetValue(true);
		int minTemp = (int)ent.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.MinimumPlayerTemperature).GetValue(true);
		int surroundingTemp = (int)ent.Stats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.ExternalTemperature).GetValue(true);

		if (_oldMax == maxTemp && _oldMin == minTemp && _oldCurrent == surroundingTemp)
		{
			return 3f;
		}

		MaximumLabel.text = string.Format("{0:N0}°", maxTemp);
		MinimumLabel.text = string.Format("{0:N0}°", minTemp);
		CurrentTemperatureLabel.text = string.Format("{0:N0}°", surroundingTemp);
		_oldMax = maxTemp;
		_oldMin = minTemp;
		_oldCurrent = surroundingTemp;

		// The slider range is widened by 14% of the working range on each side. With min 0 and max
		// 100 it spans -14 to 114, so a surrounding 50 maps to 64/128 = 0.5, and anything past 114
		// clamps to 1.
		float exceedOffset = 0.14f;
		int workingRange = maxTemp - minTemp;
		float lerp = Mathf.InverseLerp(minTemp - (workingRange * exceedOffset), maxTemp + (workingRange * exceedOffset), surroundingTemp);
		Thermometer.SetValue(lerp, 0.01f);

		return 30f;
	}
}
