/*
 * Options row that picks a language with an EnumField stepper over the localization manager's
 * language list and stores the chosen language name in the config field.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.Events;

public class OptionsLanguagePicker : OptionsComponent<string>
{
    private EnumField _enumField;
    private List<string> _languages;

    public void RefreshLanguages()
    {
        Init();
    }

    protected override void Init()
    {
        // The listener is added only on the first call, so RefreshLanguages does not subscribe
        // twice.
        if(_enumField == null)
        {
            _enumField = GetComponentInChildren<EnumField>();
            _enumField.OnValueChanged.AddListener(UpdateFromEnumField);
        }

        _languages = LocalizationManager.GetAllLanguages(true);
        _enumField.EnumNames = _languages.ToArray();
    }

    public override void GetValueFromConfig()
    {
        var val = GetVar();

        // A stored language not in the list leaves the stepper index unchanged.
        if (!_languages.Contains(val))
        {
            return;
        }

        for (var i = 0; i < _languages.Count; i++)
        {
            if (_languages[i] == val)
            {
                _enumField.Value = i;
                break;
            }
        }
    }

    public void UpdateFromEnumField(int f)
    {
        SetVar(_languages[f]);
    }
}
