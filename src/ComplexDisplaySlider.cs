/*
 * Drives a UI slider that eases its shown value toward a target, tints its background and fill
 * from the slider's normalized position, and prints the rounded target as text. The target comes
 * from SetValue or, once SetTarget has bound a machine, from the public float field named
 * FieldName, which is read by reflection on every Update. Clear drops that binding. Awake must run
 * before Update or SetMinmax because it caches the Slider, the fill Image and the Image on this
 * object.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[SDKScript]
public class ComplexDisplaySlider : HurtMonoBehavior, IMachineUIComponent<IMachine>
{
    public string            FieldName;
    public Gradient          ForegroundColor;
    public Gradient          BackgroundColor;
    public Text              ValueText;
    public float             ChaseSpeed = 1;
    public string            FormatString = "{0}";
    private Slider           _slider;
    private Image            _backgroundImage;
    private Image            _foregroundImage;
    private float            _targetDisplayValue;
    private float            _currentDisplayValue;
    private FieldInfo        _field;
    private IMachine         _target;

    public void Awake()
    {
        _slider = GetComponent<Slider>();
        _foregroundImage = _slider.fillRect.GetComponent<Image>();
        _backgroundImage = GetComponent<Image>();
    }

    public void SetValue(float value)
    {
        SetValue(value, false);
    }

    /// <summary>
    /// The value is stored even when a reflection binding exists, but the next Update overwrites it
    /// with the field's value. Passing instant = true also moves the current value, so the bar
    /// jumps with no easing.
    /// </summary>
    public void SetValue(float value, bool instant = false)
    {
        if (_field != null && _target != null)
        {
            Debug.LogError("Setting value on reflection driven UI element!");
        }

        _targetDisplayValue = value;

        if (instant)
        {
            _currentDisplayValue = _targetDisplayValue;
        }
    }

    public void SetMinmax(Vector2 minmax)
    {
        _slider.minValue = minmax.x;
        _slider.maxValue = minmax.y;
    }

    public void Update()
    {
        if (_field != null && _target != null)
        {
            // This is an unboxing cast, so the bound field must be declared as float; a field of
            // any other type throws here.
            _targetDisplayValue = (float) _field.GetValue(_target);
        }

        // Maps the slider value into 0..1 for the gradients. For example, min 0, max 200 and value
        // 50 give 0.25.
        float ratio = (_slider.value - _slider.minValue) / (_slider.maxValue - _slider.minValue);

        if (_backgroundImage != null)
        {
            _backgroundImage.color = BackgroundColor.Evaluate(ratio);
        }

        if (_foregroundImage != null)
        {
            _foregroundImage.color = ForegroundColor.Evaluate(ratio);
        }

        if (ValueText != null)
        {
            // The text shows the target value, not the eased value, so the number changes at once
            // while the bar is still sliding.
            ValueText.text = string.Format(FormatString, Mathf.RoundToInt(_targetDisplayValue));
        }

        // The step is ChaseSpeed times the slider range and is not scaled by frame time. With a
        // range of 0 to 100 and ChaseSpeed 0.05, the bar moves at most 5 units per frame.
        _currentDisplayValue = Mathf.MoveTowards(_currentDisplayValue, _targetDisplayValue, ChaseSpeed*(_slider.maxValue - _slider.minValue));
        _slider.SetValue(_currentDisplayValue, 0.01f);
    }

    public void SetChaseSpeed(float value)
    {
        ChaseSpeed = value;
    }

    public void SetTarget(IMachine target)
    {
         var reflectedType = (target.GetType());
        _target = target;
        // GetField with only a name finds public fields. If none matches, _field stays null and
        // Update keeps using the values given to SetValue.
        _field = reflectedType.GetField(FieldName);
    }

    public void Clear()
    {
        _field = null;
        _target = null;
    }

    public void Invalidated()
    {
    }
}
