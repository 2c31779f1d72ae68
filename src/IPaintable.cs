/*
 * Per-cell float value store with a dirty flag, value enumeration and cell removal.
 */
using System.Collections.Generic;

[SDKScript(Full = true)]
public interface IPaintable
{
	bool Dirty { get; set; }

	void SetValue(int cell, float val);

	float GetValue(int cell);

	IEnumerator<KeyValuePair<int, float>> AllValues();

	void RemoveCell(int cell);
}
