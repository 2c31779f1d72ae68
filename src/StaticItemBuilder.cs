using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Just for legacy purposes: allow the static item builder to also carry out middle version compatibility for game versions
/// </summary>
public class StaticItemBuilder
{
	/// <summary>
	/// Returns null, not an empty sequence; callers must check for null.
	/// </summary>
	public static IEnumerable<ItemObject> BuildStaticItems()
	{
		return null;
	}
}
