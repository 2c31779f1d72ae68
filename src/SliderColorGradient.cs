/*
 * Colours an image from a gradient, using a value mapped into the slider's range.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode, RequireComponent(typeof(Slider)), SDKScript(Full=true)]
public class SliderColorGradient : MonoBehaviour
{
	public Gradient Gradient;
	public Image Image;
	private Slider _slider;

	public void SetSliderValue(float value)
	{
		if (this._slider == null)
		{
			this._slider = base.GetComponent<Slider>();
		}
		// Maps the value to the 0 to 1 span of the slider's range, so 50 with min 0 and max 200
		// gives 0.25.
		value = (value - this._slider.minValue) / (this._slider.maxValue - this._slider.minValue);
		this.Image.color = this.Gradient.Evaluate(value);
	}
}
