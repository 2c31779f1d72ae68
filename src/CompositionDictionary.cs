using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dictionary the engine can serialize: it is stored as parallel key and value lists and worked
/// on as a Dictionary, which is rebuilt from the lists on first use after loading and written back
/// to them before saving.
/// </summary>
[Serializable]
public class CompositionDictionary<TKey, TValue> : ISerializationCallbackReceiver, IEnumerable<KeyValuePair<TKey, TValue>>
{
	[SerializeField]
	private List<TKey> _keys = new List<TKey>();

	[SerializeField]
	private List<TValue> _values = new List<TValue>();

	[NonSerialized]
	private Dictionary<TKey, TValue> _workingDictionary;

	public Dictionary<TKey, TValue> WorkingDictionary
	{
		get
		{
			if (_workingDictionary == null)
			{
				_workingDictionary = new Dictionary<TKey, TValue>();
				int count = Math.Min(_keys.Count, _values.Count);
				for (int i = 0; i < count; i++)
				{
					// A null key cannot go into a Dictionary (e.g. a missing asset reference), so it is dropped.
					if (_keys[i] != null)
					{
						_workingDictionary[_keys[i]] = _values[i];
					}
				}
			}
			return _workingDictionary;
		}
		set
		{
			_workingDictionary = value;
		}
	}

	public TValue this[TKey key]
	{
		get { return WorkingDictionary[key]; }
		set { WorkingDictionary[key] = value; }
	}

	public virtual int Count
	{
		get { return WorkingDictionary.Count; }
	}

	public bool ContainsKey(TKey key)
	{
		return WorkingDictionary.ContainsKey(key);
	}

	public bool TryGetValue(TKey key, out TValue value)
	{
		return WorkingDictionary.TryGetValue(key, out value);
	}

	public void Add(TKey key, TValue value)
	{
		WorkingDictionary.Add(key, value);
	}

	public bool Remove(TKey key)
	{
		return WorkingDictionary.Remove(key);
	}

	public virtual void Clear()
	{
		WorkingDictionary.Clear();
	}

	/// <summary>
	/// Copies of the keys and values, in matching order.
	/// </summary>
	public List<TKey> GetKeys()
	{
		return new List<TKey>(WorkingDictionary.Keys);
	}

	public List<TValue> GetValues()
	{
		return new List<TValue>(WorkingDictionary.Values);
	}

	/// <summary>
	/// The stored key list itself, no copy: for data that no longer changes. Its order matches
	/// GetValuesStaticFast. The caller must not modify it.
	/// </summary>
	public List<TKey> GetKeysStaticFast()
	{
		SyncLists();
		return _keys;
	}

	public List<TValue> GetValuesStaticFast()
	{
		SyncLists();
		return _values;
	}

	public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
	{
		return WorkingDictionary.GetEnumerator();
	}

	IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
	{
		return GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void OnBeforeSerialize()
	{
		SyncLists();
	}

	public void OnAfterDeserialize()
	{
		// The lists are the loaded state now; the dictionary is rebuilt from them when next used.
		_workingDictionary = null;
	}

	private void SyncLists()
	{
		if (_workingDictionary == null)
		{
			return;
		}
		_keys.Clear();
		_values.Clear();
		foreach (KeyValuePair<TKey, TValue> pair in _workingDictionary)
		{
			_keys.Add(pair.Key);
			_values.Add(pair.Value);
		}
	}
}
