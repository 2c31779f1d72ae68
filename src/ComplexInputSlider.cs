/*
 * Wraps a Slider found on a parent or on this object and writes its rounded value into a child
 * Text every frame. It raises OnValueChanged once, on the first frame the value holds still after
 * it has moved. The Slider and Text are looked up lazily and cached on first use.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ComplexInputSlider : HurtMonoBehavior
{
    private float  _lastFrameValue;
    private bool   _isDirty;

    [System.NonSerialized]
    public FloatEvent OnValueChanged = new FloatEvent();

    protected Slider Slider
    {
        get
        {
            if (!__slider)
            {
                __slider = GetComponentInParent<Slider>() ?? GetComponent<Slider>();
            }
            return __slider;
        }
    }

    private Text     Text
    {
        get
        {
            if (!__text)
            {
                __text = GetComponentInChildren<Text>();
            }
            return __text;
        }
    }

    private Slider __slider;
    private Text __text;

    public void SetValuePure([UsedImplicitly] float value)
    {
        // The stored previous value is set before the slider moves, so Update compares the slider
        // against the value set here and not against the old one.
        _lastFrameValue = value;
        Slider.SetValue(value, 0.01f);
    }

    public void Update()
    {
        Text.text = Mathf.RoundToInt(Slider.value).ToString();

        // While the value keeps changing (for example during a drag), the slider is only marked
        // dirty. The event fires on the first frame the value matches the previous frame's value,
        // so one drag produces one event.
        if (Mathf.Approximately(Slider.value, _lastFrameValue))
        {
            if (_isDirty)
            {
                OnValueChanged.SafeInvoke(Slider.value);
                _isDirty = false;
            }
        }
        else
        {
            _isDirty = true;
        }

        _lastFrameValue = Slider.value;
    }

    public void SetMinMax(Vector2 minmax)
    {
        Slider.minValue = minmax.x;
        Slider.maxValue = minmax.y;
    }

    public void SetInteractable(bool isEnabled)
    {
        Slider.interactable = isEnabled;
    }
}
