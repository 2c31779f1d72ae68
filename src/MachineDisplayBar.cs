/*
 * Binds a MachineBar to a label, a value text and a slider, re-reading the bar's value, range and
 * colours every frame until Clear detaches it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MachineDisplayBar : HurtMonoBehavior
{
    private MachineBar _bar;

    public Text Label;
    public Text Value;
    public Image Background;
    public Image SliderHandle;
    public Slider Slider;

    public void SetData(MachineBar bar)
    {
        _bar = bar;
        Label.text = _bar.LabelKey.String;
        Slider.value = _bar.Value();
        var range = _bar.Range();
        Slider.minValue = range.x;
        Slider.maxValue = range.y;
    }

	private void Update()
	{
		if (_bar == null)
		{
		    return;
		}
        if (!_bar.LabelKey.Valid)
        {
            // An invalid localized term is recomputed so the label text is refreshed.
            _bar.LabelKey.Recalculate();
            Label.text = _bar.LabelKey.String;
        }
		var value = _bar.Value();
		Slider.value = value;
		Background.color = _bar.GetBackgroundColor();
		SliderHandle.color = _bar.GetForegroundColor();
	    // One decimal place: 3.14159 shows as 3.1.
	    Value.text = value.ToString("F1");
		var range = _bar.Range();
		Slider.minValue = range.x;
		Slider.maxValue = range.y;
	}

	public void Clear()
	{
	    if (_bar == null)
	    {
	        return;
	    }
		// Clearing nulls the bar's delegates, so that bar must not be passed to SetData again;
		// dropping _bar stops Update from calling them.
		_bar.Clear();
		_bar = null;
	}
}
