/*
 * Generic base for an options row bound by reflection to one field of the options menu's temporary
 * config. SetData stores the field and labels the row with a localized upper-case term. It then
 * moves the row under the scroll area of the tab named by the attribute and calls the subclass's
 * Init. OnEnable refreshes the shown value through GetValueFromConfig. GetVar and SetVar read and
 * write the field, converting between T and the field's type, and enums go through their names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public abstract class OptionsComponent<T> : HurtMonoBehavior, IOptionsComponent
{
    public Text Label;

    private LocalizedText _localizedText;

    private FieldInfo _fieldInfo;

    /// <summary>
    /// Static in a generic class, so each closed type such as OptionsComponent&lt;int&gt; keeps its
    /// own cache, filled once per enum type.
    /// </summary>
    private static Dictionary<Type, string[]> _enumCache = new Dictionary<Type, string[]>();

    protected abstract void Init();
    public abstract void GetValueFromConfig();

    protected Type FieldType()
    {
        return _fieldInfo.FieldType;
    }

    public virtual void SetData(FieldInfo fieldInfo, HurtworldOptionAttribute optionAttribute)
    {
        _fieldInfo = fieldInfo;

        if (_localizedText == null)
        {
            _localizedText = Label.gameObject.GetOrAddComponent<LocalizedText>();
            _localizedText.ToUpper = true;
        }

        _localizedText.SetTerm(optionAttribute.Label);

        var window = WindowManager.GetWindow<OptionsMenu>(false);

        // Any other tab value leaves the row under its current parent.
        switch (optionAttribute.Tab)
        {
            case EOptionsMenuTab.Graphics:
                transform.SetParent(window.GraphicsTab.ScrollArea);
                break;
            case EOptionsMenuTab.Sound:
                transform.SetParent(window.SoundTab.ScrollArea);
                break;
            case EOptionsMenuTab.Controls:
                transform.SetParent(window.ControlsTab.ScrollArea);
                break;
        }

        Init();
    }

    void OnEnable()
    {
        // Before SetData there is no field to read, so an early enable shows nothing.
        if (_fieldInfo != null)
        {
            GetValueFromConfig();
        }
    }

    protected T GetVar()
    {
        if (_fieldInfo == null)
        {
            return default(T);
        }

        var config = WindowManager.GetWindow<OptionsMenu>(false).GetTemporaryConfig();

        var s = _fieldInfo.GetValue(config);

        // Converts the boxed field value to T; e.g. an enum field read as int yields its
        // underlying number.
        return (T)Convert.ChangeType(s, typeof(T));
    }

    protected void SetVar(T val)
    {
        var config = WindowManager.GetWindow<OptionsMenu>(false).GetTemporaryConfig();

        if (FieldType().IsEnum)
        {
            // Requires T to be int for enum fields; the int is used as a position in the names
            // array, which is ordered by underlying value, and that name is parsed back to the
            // enum.
            var intVal = (int)(object)val;

            // Enum.GetName is super slow, use an enum cache instead...
            string[] enumNames;
            if (!_enumCache.TryGetValue(FieldType(), out enumNames))
            {
                enumNames = Enum.GetNames(FieldType());
                _enumCache[FieldType()] = enumNames;
            }

            var name = enumNames[intVal];
            var o = Enum.Parse(FieldType(), name);

            _fieldInfo.SetValue(config, o);
            return;
        }

        var x = Convert.ChangeType(val, FieldType());
        _fieldInfo.SetValue(config, x);
    }
}
