/*
 * Integer options row for a display index, limited to 0 through the number of connected displays
 * minus one. Typed text and the increment and decrement buttons all go through SetValue, which
 * clamps, writes the config field and shows the stored value back.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class OptionsDisplayIndexComponent : OptionsComponent<int>
{
    public InputField Input;

    private int _minValue = int.MinValue;
    private int _maxValue = int.MaxValue;

    public override void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute)
    {
        _minValue = 0;
        // With one connected display the range is 0 to 0.
        _maxValue = Display.displays.Length - 1;

        Input.contentType = InputField.ContentType.IntegerNumber;

        base.SetData(fieldInfo, optionAttribute);
    }

    protected override void Init()
    {
    }

    public override void GetValueFromConfig()
    {
        Input.text = Mathfx.Clamp(GetVar(), _minValue, _maxValue).ToString();
    }

    public void SetValueFromString(string s)
    {
        int val;
        // Text that does not parse as an integer is ignored.
        if (int.TryParse(s, out val))
        {
            SetValue(val);
        }
    }

    public void SetValue(int f)
    {
        f = Mathf.Clamp(f, _minValue, _maxValue);
        SetVar(f);
        Input.text = GetVar().ToString();
    }

    public void Increment()
    {
        SetValue(GetVar() + 1);
    }

    public void Decrement()
    {
        SetValue(GetVar() - 1);
    }
}
