/*
 * Runs the prefab-key row, the top tier of a four-level string mapping that ends in a
 * ConstructionAttachmentIdentifier. Rebuild takes that top dictionary and lays out one button per
 * key. SetValue hands the chosen key's sub-dictionary down to ChildRow. ResolveIdentifier works
 * the other way: it collects the child's identifier and stamps the prefab key on it. Identifiers
 * resolved under each key are remembered, so returning to a prefab key restores the choices last
 * made beneath it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PrefabKeySortRow : ConstructionSortRow<string> {

    /// <summary>
    /// Prefab key to placement, size and material tiers; null until Rebuild succeeds, which the
    /// readers below check for.
    /// </summary>
    private Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>>>> _childMapping;
    /// <summary>
    /// Last identifier resolved under each prefab key; written by ResolveIdentifier and read by
    /// SetValue to restore the child row.
    /// </summary>
    Dictionary<string, ConstructionAttachmentIdentifier> _memory = new Dictionary<string, ConstructionAttachmentIdentifier>();

    private PrefabKeySortRow()
    {
    }

    /// <summary>
    /// Moves the selection to the key after the current one in dictionary enumeration order. It
    /// wraps to the first key after the last key, or when the current key is not present.
    /// </summary>
    public override void Increment()
    {
        if (null == _childMapping || _childMapping.Count == 0)
            return;

        var sizeEnumerator = _childMapping.GetEnumerator();

        bool found = false;
        // Counts keys up to and including the current one, so it equals the next key's button
        // position, matching the order Rebuild filled buttons in; with keys A, B, C and B
        // selected, index is 2 when C is reached and Buttons[2] is targeted.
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

        // Rebuild lays out buttons only for more than one key, so the list can be empty here.
        if (this.Buttons.Count > 0)
        {
            ConstructionBrowserCursor.SetTargetTransform(Buttons[0].transform);
        }
    }

    /// <summary>
    /// Takes the prefab-key tier as a plain IDictionary and returns false when it is null.
    /// </summary>
    public override bool Rebuild(object parentKey, IDictionary dictionary)
    {
        this.ParentKey = parentKey;

        // A null dictionary passes the cast and is caught below, while a dictionary of any other
        // type throws InvalidCastException here.
        Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>>>> mySizeMapping = (Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>>>>)dictionary;

        if (mySizeMapping == null)
        {
            Debug.LogError("Failed to get dictionary!", this);
            return false;
        }

        _childMapping = mySizeMapping;

        // The highlight starts on the selected-sprite display and moves to a button only if one
        // matches CurrentValue below.
        this.SetHighlightPosition(CurrentlySelectedSprite.transform);

        var sizeEnumerator = _childMapping.GetEnumerator();

        int grabIndex = 0;

        // With a single key no buttons are filled and grabIndex stays 0 when passed to
        // ReleaseButtons.
        if (_childMapping.Count > 1)
        {
            while (sizeEnumerator.MoveNext())
            {
                var newObject = GetButtonInstance(grabIndex);
                newObject.Value = sizeEnumerator.Current.Key;
                newObject.OnPressAction.RemoveAllListeners();
                newObject.OnPressAction.AddListener(SetValue);
                newObject.SetSprite(GetSprite(sizeEnumerator.Current.Key));
                newObject.SetParentSortRow(this);

                if (sizeEnumerator.Current.Key.Equals(this.CurrentValue))
                {
                    newObject.SetSelected(true);
                    this.SetHighlightPosition(newObject.transform);
                }

                grabIndex++;
            }
        }

        this.ReleaseButtons(grabIndex);

        var currentValue = GetCurrentValue();

        // Re-applies the previous key only if it still exists, which rebuilds the child rows;
        // unlike SizeKeySortRow, no fallback key is chosen and the row is never hidden.
        if (!string.IsNullOrEmpty(currentValue) && _childMapping.ContainsKey(currentValue))
        {
            SetValue(currentValue);
        }

        return true;
    }

    /// <summary>
    /// Resolves bottom-up: the child chain fills the lower keys and this row adds PrefabKey. The
    /// result is then stored in _memory under the current key before it is returned.
    /// </summary>
    public override ConstructionAttachmentIdentifier ResolveIdentifier()
    {
        ConstructionAttachmentIdentifier childIdentifier = ChildRow.ResolveIdentifier();
        childIdentifier.PrefabKey = GetCurrentValue();

        _memory[GetCurrentValue()] = childIdentifier;

        return childIdentifier;
    }

    protected override int GetCurrentCount()
    {
        return (_childMapping != null) ? _childMapping.Count : 0;
    }

    /// <summary>
    /// Returns the placement tier for the selected key. It returns null when nothing is built yet
    /// or the key is missing, since TryGetValue leaves the out value null.
    /// </summary>
    protected override System.Collections.IDictionary GetChildMapping()
    {
        if (_childMapping == null)
        {
            return null;
        }

        var currentValue = GetCurrentValue();

        Dictionary<string, Dictionary<string, Dictionary<string, ConstructionAttachmentIdentifier>>> sizeMapping;
        _childMapping.TryGetValue(currentValue, out sizeMapping);

        return sizeMapping;
    }

    /// <summary>
    /// value must be a non-null string: a non-string fails the cast and a null key makes the lookup
    /// throw.
    /// </summary>
    protected override void SetValue(object value)
    {
        ConstructionAttachmentIdentifier existingChildIdentifier;
        // A remembered key skips base.SetValue: it sets CurrentValue and the sprite directly,
        // restores the child's last identifier, and then rebuilds the child from this key's
        // sub-dictionary.
        if (_memory.TryGetValue((string)value, out existingChildIdentifier))
        {
            CurrentValue = value;

            CurrentlySelectedSprite.SetSprite(GetSprite(GetCurrentValue().ToString()));

            //set the child's value to the memory for this current value
            ChildRow.SetIdentifier(existingChildIdentifier);

            // rebuild child with the child's dictionary
            IDictionary childMapping = GetChildMapping();
            if (childMapping != null)
            {
                // The child is shown only when its Rebuild returns true; a row that hides itself,
                // as SizeKeySortRow does for a single key, returns false.
                if (ChildRow.Rebuild(this.CurrentValue, childMapping))
                    ChildRow.Show();
            }
        }
        else
        {
            // Keys never resolved before go through the base class handling.
            base.SetValue(value);
        }
    }

    /// <summary>
    /// Applies a full identifier top-down: selecting PrefabKey first rebuilds the child from the
    /// matching tier, and then the child picks its own key from the same identifier.
    /// </summary>
    public override void SetIdentifier(ConstructionAttachmentIdentifier currentIdentifier)
    {
        SetValue(currentIdentifier.PrefabKey);
        ChildRow.SetIdentifier(currentIdentifier);
    }

    /// <summary>
    /// Sprites are looked up with a tier prefix, so key Wall asks the base for PrefabKey_Wall.
    /// </summary>
    protected override Sprite GetSprite(string value)
    {
        return base.GetSprite(string.Format("PrefabKey_{0}", value));
    }
}
