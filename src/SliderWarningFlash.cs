/*
 * Hides a CanvasGroup until the parent Slider reaches NormalizedWarningAmount, then pulses its
 * alpha between 0 and 1. For example, with min 0 and max 200, a value of 160 normalizes to 0.8 and
 * flashes at the 0.75 default.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderWarningFlash : HurtMonoBehavior
{
    private Slider _slider;
    private CanvasGroup _canvasGroup;

    [Range(0f, 1f)]
    public float NormalizedWarningAmount = 0.75f;

    public float FlashFrequency = 10f;

	// Use this for initialization
	public void Awake ()
	{
		_slider = GetComponentInParent<Slider>();
	    _canvasGroup = GetComponent<CanvasGroup>();
	}
	
	// Update is called once per frame
	public void Update ()
	{
        float normalValue = (_slider.value - _slider.minValue)/(_slider.maxValue - _slider.minValue);

        if (normalValue < NormalizedWarningAmount)
        {
            _canvasGroup.alpha = 0;
            return;
        }

        // (sin+1)/2 maps the wave to 0..1. At a FlashFrequency of 10, one cycle takes about 0.63
        // seconds.
        _canvasGroup.alpha = (Mathf.Sin(Time.time*FlashFrequency)+1f)/2f;
	}
}
