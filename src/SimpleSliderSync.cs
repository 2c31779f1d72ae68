/*
 * Keeps a slider and an input field showing the same float. Setting Value wires the listeners on
 * first use, pushes the value to both controls and raises OnValueChanged. Slider moves feed back
 * into Value, and finished text edits do too when they parse within the slider's range; other text
 * is ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleSliderSync : HurtMonoBehavior
{
  public UnityEngine.UI.InputField Input;

  public UnityEngine.UI.Slider Slider;

  private float _value;

  public float Value
  {
    get
    {
      return _value;
    }

    set
    {
      if (!_isInit)
      {
        Init();
      }

      _value = value;
      Slider.SetValue(_value);
      // The "##.###" format drops leading and trailing zeros, so 0.5 shows as ".5".
      Input.text = _value.ToString("##.###");
      OnValueChanged.Invoke();
    }
  }

  private bool _isInit;

  public UnityEvent OnValueChanged;

  private void Init()
  {
    Slider.onValueChanged.AddListener(UpdateFromSlider);
    Input.onEndEdit.AddListener(UpdateFromInput);

    _isInit = true;
  }

  private void Start()
  {
    if (!_isInit)
    {
      Init();
    }
  }

  private void UpdateFromInput(string s)
  {
    float f;
    //it should only be possible to make a valid parse
    if (float.TryParse(s, out f) && f >= Slider.minValue && f <= Slider.maxValue)
    {
      Value = f;
    }
  }

  private void UpdateFromSlider(float f)
  {
    Value = f;
  }
}
