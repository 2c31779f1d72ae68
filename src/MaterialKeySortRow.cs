/*
 * The last row of the browser chain, keyed by material name and mapping straight to attachment
 * identifiers, so it has no child lookup. Rebuild shows buttons only when there are several
 * materials. With a single material it selects that one, hides itself and returns false. Every
 * value change calls the window's ResolveIdentifier so the combined identifier is applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MaterialKeySortRow : ConstructionSortRow<string>
{
    private Dictionary<string, ConstructionAttachmentIdentifier> _rootMapping;

    public override bool Rebuild(object parentKey, IDictionary dictionary)
    {
        ParentKey = parentKey;
        // The parent must pass a Dictionary<string, ConstructionAttachmentIdentifier>; anything
        // else logs and returns false.
        var mapping = dictionary as Dictionary<string, ConstructionAttachmentIdentifier>;

        if (mapping == null)
        {
            Debug.LogError("Failed to get dictionary!", this);
            return false;
        }

        _rootMapping = mapping;
        // Resets the cursor to the selected display; a button matching the current value moves it
        // back below.
        SetHighlightPosition(CurrentlySelectedSprite.transform);

        var entries = _rootMapping.GetEnumerator();
        var buttonCount = 0;

        if (_rootMapping.Count > 1)
        {
            while (entries.MoveNext())
            {
                var button = GetButtonInstance(buttonCount);
                button.Value = entries.Current.Key;
                // Pooled buttons are reused, so old listeners are cleared before the new one is
                // added.
                button.OnPressAction.RemoveAllListeners();
                button.SetSprite(GetSprite(entries.Current.Key));
                button.OnPressAction.AddListener(SetValue);

                button.SetParentSortRow(this);
                if (entries.Current.Key.Equals(CurrentValue))
                {
                    button.SetSelected(true);
                    SetHighlightPosition(button.transform);
                }

                buttonCount++;
            }
        }

        ReleaseButtons(buttonCount);

        // With exactly one entry it is chosen automatically and the row hides; an empty lookup
        // makes First throw.
        if (_rootMapping.Count <= 1)
        {
            SetValue(_rootMapping.First().Key);
            gameObject.SetActive(false);
            return false;
        }

        gameObject.SetActive(true);
        // Keeps the previous material when the new lookup still has it, otherwise falls back to
        // the first entry.
        if (_rootMapping.ContainsKey(GetCurrentValue()))
            SetValue(GetCurrentValue());
        else
            SetValue(_rootMapping.First().Key);

        return true;
    }

    public override ConstructionAttachmentIdentifier ResolveIdentifier()
    {
        // Fills in only MaterialKey.
        return new ConstructionAttachmentIdentifier { MaterialKey = GetCurrentValue() };
    }

    protected override void SetValue(object value)
    {
        base.SetValue(value);

        WindowManager.GetWindow<ConstructionBrowserWindow>().ResolveIdentifier();
    }

    protected override IDictionary GetChildMapping()
    {
        return null;
    }

    public override void SetIdentifier(ConstructionAttachmentIdentifier currentIdentifier)
    {
        SetValue(currentIdentifier.MaterialKey);
    }

    protected override Sprite GetSprite(string value)
    {
        // Sprites are looked up under a "MaterialKey_" prefix, e.g. a key "Wood" loads
        // "MaterialKey_Wood".
        return base.GetSprite("MaterialKey_" + value);
    }

    public override void SetSelectionFinished(bool isFinished)
    {
        // As the last row it has no child to forward to; only its own cursor changes.
        ConstructionBrowserCursor.SetValid(isFinished);
    }

    protected override int GetCurrentCount()
    {
        return _rootMapping?.Count ?? 0;
    }

    public override void Increment()
    {
        if (_rootMapping == null || _rootMapping.Count == 0)
        {
            return;
        }

        // Selects the key after the current one and wraps around. E.g. with keys A, B, C and
        // current B, the loop marks B at index 1 and selects C at index 2; with current C the loop
        // ends and A is chosen.
        bool wasNext = false;
        var entries = _rootMapping.GetEnumerator();

        int index = 0;

        while (entries.MoveNext())
        {
            if (wasNext)
            {
                SetValue(entries.Current.Key);
                // Button indices match enumeration order because Rebuild filled the buttons by
                // enumerating the same dictionary.
                ConstructionBrowserCursor.SetTargetTransform(Buttons[index].transform);
                return;
            }
            else if (entries.Current.Key == GetCurrentValue())
            {
                wasNext = true;
            }

            index++;
        }

        //It got here, it loops
        SetValue(_rootMapping.First().Key);

        // The cursor moves to the first button only when there are pooled buttons.
        if (Buttons.Count > 0)
        {
            ConstructionBrowserCursor.SetTargetTransform(Buttons[0].transform);
        }
    }
}
