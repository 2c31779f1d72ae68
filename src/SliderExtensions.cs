using UnityEngine;
using UnityEngine.UI;

public static class SliderExtensions
{
	/// <summary>
	/// Moves the slider only when the value differs by more than threshold, so tiny per-frame
	/// changes don't refresh it; a change fires onValueChanged as usual.
	/// </summary>
	public static void SetValue(this Slider slider, float value, float threshold = 0f)
	{
		if (Mathf.Abs(slider.value - value) > threshold)
		{
			slider.value = value;
		}
	}
}
