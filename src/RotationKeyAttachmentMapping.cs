/*
 * Maps a rotation key to one structure attachment point through six fixed fields instead of a
 * dictionary. Keys 0, 8, 12, 4, 3 and 1 each have a slot, and 16 shares the slot of 1, so setting
 * key 16 overwrites key 1. Any other key logs an error; reads of it return null and writes to it
 * are dropped.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotationKeyAttachmentMapping
{
	private StructureAttachmentPoint _key0;

	private StructureAttachmentPoint _key8;

	private StructureAttachmentPoint _key12;

	private StructureAttachmentPoint _key4;

	private StructureAttachmentPoint _key3;

	private StructureAttachmentPoint _key1;

	public StructureAttachmentPoint this[sbyte key]
	{
		get
		{
			return GetValue(key);
		}
		set
		{
			SetValue(key, value);
		}
	}

	private void SetValue(sbyte key, StructureAttachmentPoint value)
	{
		switch (key)
		{
		case 0:
			_key0 = value;
			break;
		case 8:
			_key8 = value;
			break;
		case 12:
			_key12 = value;
			break;
		case 4:
			_key4 = value;
			break;
		case 3:
			_key3 = value;
			break;
		case 1:
			_key1 = value;
			break;
		case 16:
			_key1 = value;
			break;
		default:
			Debug.LogError("Unsupported rotation key: " + key);
			break;
		}
	}

	private StructureAttachmentPoint GetValue(sbyte key)
	{
		switch (key)
		{
		case 0:
			return _key0;
		case 8:
			return _key8;
		case 12:
			return _key12;
		case 4:
			return _key4;
		case 3:
			return _key3;
		case 1:
			return _key1;
		case 16:
			return _key1;
		default:
			Debug.LogError("Unsupported rotation key: " + key);
			return null;
		}
	}

	public bool ContainsKey(sbyte rotationKey)
	{
		// A slot holding null reads as absent, so Remove and ContainsKey agree.
		return GetValue(rotationKey) != null;
	}

	public void Remove(sbyte rotationkey)
	{
		SetValue(rotationkey, null);
	}

	public int GetCount()
	{
		// Counts filled slots, at most 6; keys 1 and 16 together count once.
		int count = 0;
		if (_key0 != null)
		{
			count++;
		}
		if (_key8 != null)
		{
			count++;
		}
		if (_key12 != null)
		{
			count++;
		}
		if (_key4 != null)
		{
			count++;
		}
		if (_key3 != null)
		{
			count++;
		}
		if (_key1 != null)
		{
			count++;
		}
		return count;
	}

	public bool IsVisible()
	{
		// Visibility needs a filled slot whose Count is at least 8; a filled slot with a lower
		// Count does not qualify.
		if (_key0 != null && _key0.Count >= 8)
		{
			return true;
		}
		if (_key8 != null && _key8.Count >= 8)
		{
			return true;
		}
		if (_key12 != null && _key12.Count >= 8)
		{
			return true;
		}
		if (_key4 != null && _key4.Count >= 8)
		{
			return true;
		}
		if (_key3 != null && _key3.Count >= 8)
		{
			return true;
		}
		if (_key1 != null && _key1.Count >= 8)
		{
			return true;
		}
		return false;
	}

	public void CopyToList(List<sbyte> list)
	{
		// Appends without clearing the list, in the order 0, 12, 8, 4, 3, 1, and reports the
		// shared slot as 1.
		if (_key0 != null && _key0.Count >= 8)
		{
			list.Add(0);
		}
		if (_key12 != null && _key12.Count >= 8)
		{
			list.Add(12);
		}
		if (_key8 != null && _key8.Count >= 8)
		{
			list.Add(8);
		}
		if (_key4 != null && _key4.Count >= 8)
		{
			list.Add(4);
		}
		if (_key3 != null && _key3.Count >= 8)
		{
			list.Add(3);
		}
		if (_key1 != null && _key1.Count >= 8)
		{
			list.Add(1);
		}
	}

	public StructureAttachmentPoint GetFirst()
	{
		// The search order here is 0, 8, 12, 4, 3, 1, unlike CopyToList, and Count is not checked.
		if (_key0 != null)
		{
			return _key0;
		}
		if (_key8 != null)
		{
			return _key8;
		}
		if (_key12 != null)
		{
			return _key12;
		}
		if (_key4 != null)
		{
			return _key4;
		}
		if (_key3 != null)
		{
			return _key3;
		}
		if (_key1 != null)
		{
			return _key1;
		}
		return null;
	}
}
