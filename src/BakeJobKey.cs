/*
 * Value key for a bake job: two keys are equal when they hold the same set of attachments and the
 * same UV override for each attachment. The hash is computed once and cached until Clear, so the
 * contents must not change while the key sits in a dictionary. Clear lets a pooled instance be
 * reused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full=true)]
[Pool(220, false)]
public class BakeJobKey
{
	public HashSet<MeshAttachment>                     Attachments = new HashSet<MeshAttachment>();
	public Dictionary<MeshAttachment, Vector2>         UVOverrides = new Dictionary<MeshAttachment, Vector2>();
    
	private int                                        _hash;
	private bool                                         _hasHash;
	/// <summary>
	/// Counts the holders of the cached mesh; BakeJobCache evicts a key only when this is below 1.
	/// </summary>
	public 	int                                         ReferenceCount;

	public void Clear()
	{
		Attachments.Clear();
		UVOverrides.Clear();
		_hasHash = false;
	}

	public override int GetHashCode()
	{
		if(_hasHash)
		{
			return _hash;
		}
		
		GenerateHash();
		return _hash;
	}

	private void GenerateHash()
	{
		var _key = 0;
		const int prime = 397;

		var _attachmentsEn = Attachments.GetEnumerator();
		var _attachmentHash = 0;

		// Hashes are summed so the result does not depend on enumeration order, which can differ
		// between equal sets; null attachments are skipped.
		while (_attachmentsEn.MoveNext())
		{
			if(_attachmentsEn.Current == null)
			{
				continue;
			}

			_attachmentHash += _attachmentsEn.Current.GetHashCode();
		}

		_key += _attachmentHash;

		var _uvEnumerator = UVOverrides.GetEnumerator();
		var _uvHash = 0;

		while (_uvEnumerator.MoveNext())
		{
			_uvHash += _uvEnumerator.Current.GetHashCode();
		}

		// Example: an attachment sum of 2 and a UV sum of 5 give (2*397)^5 = 794^5 = 799; overflow
		// wraps in the default unchecked context.
		_key = (_key * prime) ^ _uvHash;
		_hash = _key;
		_hasHash = true;
	}

	public override bool Equals(object obj)
	{
		if (obj == null)
		{
			return false;
		}

		// obj must be a BakeJobKey; any other type makes the cast throw InvalidCastException.
		BakeJobKey _other = (BakeJobKey)obj;

		// Equal counts make the later one-way containment checks enough to prove that the sets
		// match.
		if(_other.Attachments.Count != Attachments.Count)
		{
			return false;
		}

		if(_other.UVOverrides.Count != UVOverrides.Count)
		{
			return false;
		}

		var _enumerator1 = Attachments.GetEnumerator();

		while(_enumerator1.MoveNext())
		{
			if(!_other.Attachments.Contains(_enumerator1.Current))
			{
				return false;
			}
		}

		var _enumerator2 = UVOverrides.GetEnumerator();

		while(_enumerator2.MoveNext())
		{
			if(!_other.UVOverrides.ContainsKey(_enumerator2.Current.Key))
			{
				return false;
			}

			var _currentUV = _enumerator2.Current.Value;
			var _otherUV = _other.UVOverrides[_enumerator2.Current.Key];

			if(_otherUV != _currentUV)
			{
				return false;
			}
		}

		return true;
	}
}
