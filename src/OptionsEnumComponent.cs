/*
 * Options row that edits an enum config field with an EnumField stepper, filling the stepper with
 * the enum's names and values and optionally listing them in reverse. When Reverse is set, stepper
 * index and stored index are mirrored in both directions: with 4 names, stored 0 shows as 3, and
 * stepper 1 stores 2.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

public class OptionsEnumComponent : OptionsComponent<int>
{
    private EnumField _enumField;

    public bool Reverse;

    public override void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute)
    {
        var enumOpition = optionAttribute as HurtworldOptionEnumAttribute;

        // Must be set before the base call, because base.SetData calls Init, which reads Reverse.
        Reverse = enumOpition.Reverse;

        base.SetData(fieldInfo, optionAttribute);
    }

    protected override void Init()
    {
        _enumField = GetComponentInChildren<EnumField>();

        var type = FieldType();

        _enumField.EnumNames = Enum.GetNames(type);
        _enumField.EnumTypes = Enum.GetValues(type).OfType<Enum>().ToList();

        if (_enumField.EnumNames.Length != _enumField.EnumTypes.Count)
        {
            Debug.LogError("Failed to get enums of type " + type);
        }

        if (Reverse)
        {
            _enumField.EnumNames = _enumField.EnumNames.Reverse().ToArray();
            // List.Reverse works in place, while the names array is replaced by a reversed copy.
            _enumField.EnumTypes.Reverse();
        }

        _enumField.OnValueChanged.AddListener(UpdateFromEnumField);
    }

    public override void GetValueFromConfig()
    {
        //Invert value
        var val = Convert.ToInt32(GetVar());

        if (Reverse)
        {
            val = (_enumField.EnumNames.Length - 1) - val;
        }

        _enumField.Value = val;
    }

    public void UpdateFromEnumField(int f)
    {
        //Invert
        if (Reverse)
        {
            f = (_enumField.EnumNames.Length - 1) - f;
        }

        SetVar(f);
    }
}
