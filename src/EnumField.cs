/*
 * Stepper widget over a list of names: the increment and decrement buttons move the integer Value
 * within 0 to EnumNames.Length - 1 and raise OnValueChanged. Update shows the translated name for
 * Value and hides each arrow at its end of the range. Awake wires the buttons and then calls the
 * virtual Init for subclasses. Callers such as OptionsEnumComponent and OptionsLanguagePicker
 * assign EnumNames from outside, which must happen before the first Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EnumFieldUpdateEvent : UnityEvent<int>
{
}

/// <summary>
/// Base EnumField class.
/// </summary>
public class EnumField : HurtMonoBehavior
{
    [NonSerialized]
    public string[] EnumNames;

    /// <summary>
    /// When present with enough entries, these are translated for display instead of the plain
    /// names.
    /// </summary>
    [NonSerialized]
    public List<Enum> EnumTypes;

    public Text Output;
    public Button IncrementButton;
    public Button DecrementButton;

    private EnumFieldUpdateEvent _onValueChanged;

    public int Value { get; set; }

    public EnumFieldUpdateEvent OnValueChanged
    {
        // Created on first access, so listeners can be added before Awake runs.
        get { return _onValueChanged ?? (_onValueChanged = new EnumFieldUpdateEvent()); }
        set { _onValueChanged = value; }
    }

    private void Awake()
    {
        IncrementButton.onClick.AddListener(Increment);
        DecrementButton.onClick.AddListener(Decrement);
        Init();
    }

    protected virtual void Init()
    {
    }

    private void Increment()
    {
        // At the last index nothing changes and no event is raised.
        if (Value < EnumNames.Length - 1)
        {
            Value += 1;
            OnValueChanged.Invoke(Value);
        }
    }

    private void Decrement()
    {
        if (Value > 0)
        {
            Value -= 1;
            OnValueChanged.Invoke(Value);
        }
    }

    private void UpdateButtons()
    {
        if (Value < 1)
        {
            DecrementButton.GetComponent<Image>().gameObject.SetActive(false);
        }
        else
        {
            DecrementButton.GetComponent<Image>().gameObject.SetActive(true);
        }

        // With three names, Value 2 is above 1 and hides increment, while Value 0 is below 1 and
        // hides decrement.
        if (Value > EnumNames.Length - 2)
        {
            IncrementButton.GetComponent<Image>().gameObject.SetActive(false);
        }
        else
        {
            IncrementButton.GetComponent<Image>().gameObject.SetActive(true);
        }
    }

    protected virtual void Update()
    {
        // An out-of-range Value shows blank text and skips the arrow update.
        if (EnumNames.Length == 0 || Value < 0 || Value > EnumNames.Length - 1)
        {
            Output.text = string.Empty;
            return;
        }

        if (EnumTypes != null && EnumTypes.Count > Value)
        {
            Output.text = EnumTypes[Value].TryTranslation();
        }
        else
        {
            Output.text = EnumNames[Value].TryTranslation();
        }

        UpdateButtons();
    }
}
