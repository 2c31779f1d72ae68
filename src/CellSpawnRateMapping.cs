/*
 * Stores a spawn rate for each integer cell and drops any cell whose rate is zero or less. Dirty
 * is raised whenever the stored contents actually change, and stays raised until someone outside
 * resets it.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CellSpawnRateMapping : CompositionDictionary<int, float>, IPaintable
{
    public void SetValue(int cell, float val)
    {
        if (val <= 0.0f)
        {
            RemoveCell(cell);
            return;
        }

        // A new value within 0.001 of the stored one counts as no change, so Dirty stays as it
        // was.
        if (ContainsKey(cell) && System.Math.Abs(this[cell]-val) < .001f)
            return;
    
        this[cell] = val;
        Dirty = true;
    }
    public float GetValue(int cell)
    {
        float ret;
        if (TryGetValue(cell, out ret))
            return ret;
        return 0f;
    }
    public IEnumerator<KeyValuePair<int, float>> AllValues()
    {
        return GetEnumerator();
    }
    public void RemoveCell(int cell)
    {
        if (Remove(cell))
            Dirty = true;
    }
    public bool Dirty { get; set; }

    /// <summary>
    /// Rebuilds the dictionary with every key shifted by cellOffset, keeping each rate. For
    /// example, with an offset of 3 the rate at cell 5 moves to cell 8. The key and value lists are
    /// fetched before WorkingDictionary is cleared, and are read in parallel by index.
    /// </summary>
    public void TranslateAll(int cellOffset)
    {
        List<int> keys = GetKeys();
        List<float> vals = GetValues();

        WorkingDictionary.Clear();
        for (int i=0;i<vals.Count;i++)
        {
            int cell = keys[i];
            float val = vals[i];
            WorkingDictionary[cell + cellOffset] = val;
        }

        Dirty = true;
    }
}
