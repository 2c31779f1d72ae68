/*
 * Maps grid cell indices to biome weights stored as bytes from 1 to 255, with 0 represented by a
 * missing cell, and flags edits through Dirty.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class HurtBiomeGridMapping : CompositionDictionary<int, byte>, IPaintable
{
	public EBiomeBlendMode BlendMode = EBiomeBlendMode.Normalize;

	public bool Dirty { get; set; }

	public void SetValue(int cell, float val)
	{
		// Clamps to 0..1 and scales to 255: 0.5 stores 128, while 0.001 rounds to 0 and removes
		// the cell.
		byte weight = (byte) Mathfx.Clamp(UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Clamp01(val) * 255f), 0, 255);
		if (weight == 0)
		{
			RemoveCell(cell);
		}
		else
		{
			// An unchanged weight leaves Dirty untouched.
			if (ContainsKey(cell) && this[cell] == weight)
				return;
			this[cell] = weight;
			Dirty = true;
		}
	}

	public IEnumerator<KeyValuePair<int, float>> AllValues()
	{
		var entries = GetEnumerator();
		while (entries.MoveNext())
			yield return new KeyValuePair<int, float>(entries.Current.Key, entries.Current.Value / (float) byte.MaxValue);
	}

	public void RemoveCell(int cell)
	{
		if (Remove(cell))
			Dirty = true;
	}

	public float GetValue(int cell)
	{
		byte weight;
		if (TryGetValue(cell, out weight))
			return ((int) weight) / (float) byte.MaxValue;
		return 0f;
	}

	public void TranslateAll(int cellOffset)
	{
		var keys = GetKeys();
		var values = GetValues();
		WorkingDictionary.Clear();
		// Pairs keys and values by index and inserts each cell again, shifted by cellOffset.
		for (int i = 0; i < values.Count; i++)
		{
			var key = keys[i];
			var val = values[i];
			WorkingDictionary[key + cellOffset] = val;
		}
		Dirty = true;
	}

	public enum EBiomeBlendMode
	{
		Normalize,
		Greedy,
		Overlay,
	}
}
