/*
 * Runs the size-key row, whose dictionary maps each size key to a material dictionary of
 * identifiers. Rebuild lays out buttons for the size keys and always leaves a key from the new
 * mapping selected. It deactivates the whole row when only one size exists. GetChildMapping
 * exposes the selected size's material dictionary, and ResolveIdentifier adds SizeKey to whatever
 * identifier the child row returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class SizeKeySortRow : ConstructionSortRow<string>
{

    /// <summary>
    /// Size key to material key to identifier; null until the first successful Rebuild.
    /// </summary>
    private Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>> _childMapping;

    public override bool Rebuild(object parentKey, System.Collections.IDictionary dictionary)
    {
        this.ParentKey = parentKey;

        // A null dictionary reaches the error log below and returns false, while a dictionary of
        // another type throws InvalidCastException at this cast.
        Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>> mySizeMapping = (Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>>)dictionary;

        if (mySizeMapping == null)
        {
            Debug.LogError("Failed to get dictionary!", this);
            return false;
        }

        _childMapping = mySizeMapping;

        // The highlight starts on the selected-sprite display and moves to the button matching
        // CurrentValue, if any.
        SetHighlightPosition(CurrentlySelectedSprite.transform);

        var sizeEnumerator = _childMapping.GetEnumerator();

        int grabIndex = 0;

        // Buttons are filled only for two or more keys, in dictionary enumeration order, which
        // Increment relies on to map key positions to Buttons indices.
        if (_childMapping.Count > 1)
        {
            while (sizeEnumerator.MoveNext())
            {
                var newObject = GetButtonInstance(grabIndex);
                newObject.Value = sizeEnumerator.Current.Key;
                newObject.OnPressAction.RemoveAllListeners();
                newObject.OnPressAction.AddListener(SetValue);
                newObject.SetSprite(GetSprite(sizeEnumerator.Current.Key.ToString()));
                newObject.SetParentSortRow(this);

                if (sizeEnumerator.Current.Key.Equals(this.CurrentValue))
                {
                    newObject.SetSelected(true);
                    this.SetHighlightPosition(newObject.transform);
                }

                grabIndex++;
            }
        }

        ReleaseButtons(grabIndex);

        // With one key the choice is forced: that key is selected, the row is deactivated and
        // false is returned, which PrefabKeySortRow.SetValue takes as a reason not to call Show.
        // The mapping must hold at least one key, since First() throws on an empty sequence.
        if (_childMapping.Count <= 1) //if my entire tree has one value - then cut it off completely
        {
            SetValue(_childMapping.First().Key);
            gameObject.SetActive(false);
            return false;
        }
        else
        {
            gameObject.SetActive(true);
        }

        // Keeps the earlier size when the new mapping still has it and otherwise falls back to the
        // first key, so the row always ends on a key present in _childMapping.
        if (_childMapping.ContainsKey(GetCurrentValue())) //if we know which one we should be on - set it to that one instead of the first
        {
            SetValue(GetCurrentValue());
        } else
        {
            SetValue(_childMapping.First().Key);
        }

        return true;
    }

    /// <summary>
    /// Fills SizeKey into the identifier assembled by the child row; unlike PrefabKeySortRow,
    /// nothing is remembered per key.
    /// </summary>
    public override ConstructionAttachmentIdentifier ResolveIdentifier()
    {
        ConstructionAttachmentIdentifier childIdentifier = ChildRow.ResolveIdentifier();
        childIdentifier.SizeKey = GetCurrentValue();
        return childIdentifier;
    }

    /// <summary>
    /// Advances to the next size key in enumeration order, tracking its button index as
    /// PrefabKeySortRow does; with keys S, M, L and L selected, the loop ends without a successor,
    /// so S and Buttons[0] are chosen.
    /// </summary>
    public override void Increment()
    {
        if (null == _childMapping || _childMapping.Count == 0)
            return;

        var sizeEnumerator = _childMapping.GetEnumerator();

        bool found = false;
        int index = 0;

        while (sizeEnumerator.MoveNext())
        {
            if (found)
            {
                SetValue(sizeEnumerator.Current.Key);
                ConstructionBrowserCursor.SetTargetTransform(Buttons[index].transform);
                return;
            }
            else
            {
                if (sizeEnumerator.Current.Key == GetCurrentValue())
                {
                    found = true;
                }
                index++;
            }
        }

        // if nothing is found, then we are at the end - go back to the first one
        SetValue(_childMapping.First().Key);

        // The check covers rows built with a single key, which fill no buttons.
        if (this.Buttons.Count > 0)
        {
            ConstructionBrowserCursor.SetTargetTransform(Buttons[0].transform);
        }
    }

    protected override int GetCurrentCount()
    {
        return (_childMapping != null) ? _childMapping.Count : 0;
    }

    /// <summary>
    /// Returns the material dictionary for the selected size, or null when nothing is built yet or
    /// the key is missing.
    /// </summary>
    protected override System.Collections.IDictionary GetChildMapping()
    {
        var currentValue = GetCurrentValue();

        if (_childMapping == null)
        {
            return null;
        }

        Dictionary<string, ConstructionAttachmentIdentifier> materialMapping;
        _childMapping.TryGetValue(currentValue, out materialMapping);

        return materialMapping;
    }

    /// <summary>
    /// This row's SizeKey is selected before the child applies the rest of the same identifier.
    /// </summary>
    public override void SetIdentifier(ConstructionAttachmentIdentifier currentIdentifier)
    {
        SetValue(currentIdentifier.SizeKey);
        ChildRow.SetIdentifier(currentIdentifier);
    }
    
    /// <summary>
    /// Keys get a tier prefix for the sprite lookup, so key 2x2 asks the base for SizeKey_2x2.
    /// </summary>
    protected override Sprite GetSprite(string value)
    {
        return base.GetSprite(string.Format("SizeKey_{0}", value));
    }
}
