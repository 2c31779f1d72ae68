/*
 * Per-cell level values for the paint grid, stored in a CompositionDictionary and flagged Dirty
 * whenever the stored contents change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnLevelMapping : CompositionDictionary<int, float>, IPaintable
{
    public bool Dirty
    {
        get;
        set;
    }

    public void SetValue(int cell, float val)
    {
        // Zero or negative values mean no entry, so the cell is removed rather than stored.
        if (val <= 0)
        {
            RemoveCell(cell);
            return;
        }
        // A value within 0.0001 of the stored one is ignored, so repainting the same value does
        // not mark the mapping Dirty.
        if (ContainsKey(cell) && Math.Abs(this[cell] - val) < 0.0001f)
        {
            return;
        }
        this[cell] = val;
        Dirty = true;
    }

    public IEnumerator<KeyValuePair<int, float>> AllValues()
    {
        return GetEnumerator();
    }

    public void RemoveCell(int cell)
    {
        if (Remove(cell))
        {
            Dirty = true;
        }
    }

    /// <summary>
    /// Missing cells read as 0, which matches SetValue removing non-positive values.
    /// </summary>
    public float GetValue(int cell)
    {
        float val;
        if (TryGetValue(cell, out val))
        {
            return val;
        }
        return 0;
    }

    /// <summary>
    /// Re-keys every entry by adding cellOffset to its id; an offset of 5 moves cell 12's value to
    /// 17. Keys and values are snapshotted first because WorkingDictionary is cleared before it is
    /// refilled.
    /// </summary>
    public void TranslateAll(int cellOffset)
    {
        List<int> cells = GetKeys();
        List<float> values = GetValues();
        WorkingDictionary.Clear();
        for (int i = 0; i < values.Count; i++)
        {
            var cell = cells[i];
            var val = values[i];
            WorkingDictionary[cell + cellOffset] = val;
        }
        Dirty = true;
    }
}
