using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class OptionsSlider : OptionsComponent<float>
{
  private Slider _slider;
  
  private InputField _input;

  public bool UseInt;

  public bool Reverse;

  public Vector2 SliderRange;

  /// <summary>
  /// The range values must be read before the base call, since the slider bounds and UseInt are
  /// needed once Init runs.
  /// </summary>
  public override void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute)
  {
    HurtworldOptionRangeAttribute rangeAttribute = optionAttribute as HurtworldOptionRangeAttribute;
    SliderRange = new Vector2(rangeAttribute.Min, rangeAttribute.Max);
    UseInt = rangeAttribute.UseInt;

    base.SetData(fieldInfo, optionAttribute);
  }

  protected override void Init()
  {
    _slider = GetComponentInChildren<Slider>();
    _slider.minValue = this.SliderRange.x;
    _slider.maxValue = this.SliderRange.y;
    _slider.wholeNumbers = UseInt;
    _slider.onValueChanged.AddListener(UpdateFromSlider);

    _input = GetComponentInChildren<InputField>();

    _input.onEndEdit.AddListener(UpdateFromInput);
    _input.contentType = UseInt ? InputField.ContentType.IntegerNumber : InputField.ContentType.DecimalNumber;
    _input.characterLimit = 6;
    _input.text = _slider.value.ToString();
  }

  /// <summary>
  /// With Reverse, the slider shows max minus value: for a range of 0 to 10 and a stored 3, the
  /// slider sits at 7 while the text still reads 3.
  /// </summary>
  public override void GetValueFromConfig()
  {
    //refer to int/float by default. bool has own component

    if (!UseInt)
    {
      float val = GetVar();

      if (Reverse)
      {
        _slider.SetValue(_slider.maxValue - val);
      }
      else
      {
        _slider.SetValue(val);
      }

      _input.text = val.ToString("0.##");
    }
    else
    {
      // In int mode the text is written before the reversal so it shows the stored value, not the
      // slider position.
      int val = (int)GetVar();

      _input.text = val.ToString();

      if (Reverse)
      {
        val = (int)_slider.maxValue - val;
      }

      _slider.SetValue(val);
    }
  }
  
  public void UpdateFromSlider(float f)
  {
    if (Reverse)
    {
      // The slider position is turned back into the real value before storing and display.
      f = _slider.maxValue - f;
    }
    
    if (!UseInt)
    {
      SetVar(f);
    }
    else
    {
      SetVar((int)f);
    }
    
    _input.text = f.ToString("0.##");
  }

  /// <summary>
  /// Typed values are clamped to the slider range before storing; text that does not parse is
  /// ignored and leaves the config as it was.
  /// </summary>
  public void UpdateFromInput(string s)
  {
    if (!UseInt)
    {
      float f;
      //it should only be possible to make a valid parse
      if (float.TryParse(s, out f))
      {
        //clamp
        if (f < _slider.minValue)
        {
          f = _slider.minValue;
        }
        else if (f > _slider.maxValue)
        {
          f = _slider.maxValue;
        }
        
        SetVar(f);
        
        //we dont want it to refresh the number written into input back to the pretty format while they're typing
        if (Reverse)
        {
          f = _slider.maxValue - f;
        }
        
        _slider.SetValue(f);
      }
    }
    else
    {
      int f;
      //it should only be possible to make a valid parse
      if (int.TryParse(s, out f))
      {
        //we dont want it to refresh the number written into input back to the pretty format while they're typing
        if (f < _slider.minValue)
        {
          f = (int)_slider.minValue;
        }
        else if (f > _slider.maxValue)
        {
          f = (int)_slider.maxValue;
        }

        SetVar(f);
        
        if (Reverse)
        {
          f = (int)_slider.maxValue - f;
        }
        _slider.SetValue(f);
      }
    }
  }
}
