/*
 * Integer options row limited to the Min and Max of its HurtworldOptionIntAttribute. Typed text
 * and the increment and decrement buttons all pass through SetValue.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class OptionsIntComponent : OptionsComponent<int>
{
    public InputField Input;

    private int _minValue = int.MinValue;
    private int _maxValue = int.MaxValue;

    public override void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute)
    {
        var intOpition = optionAttribute as HurtworldOptionIntAttribute;
        _minValue = intOpition.Min;
        _maxValue = intOpition.Max;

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
        // Clamped before writing, and the text is reread from the config; e.g. with Max 10, typing
        // 15 stores and shows 10.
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
