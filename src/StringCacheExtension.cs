/*
 * Caches the string form of each int, so repeated calls for one value return the same string
 * instance. For example, 42 is converted once and later calls return the stored "42". The cache
 * gains one entry per distinct value and is never emptied.
 */
using System;
using System.Collections.Generic;

public static class StringCacheExtension
{
	private static readonly Dictionary<int, string> _toStringLookup = new Dictionary<int, string>();

	public static string CachedToString(this Int32 value)
	{
		string cachedResult;
		if (!_toStringLookup.TryGetValue(value, out cachedResult))
		{
			cachedResult = value.ToString();
			_toStringLookup[value] = cachedResult;
		}
		return cachedResult;
	}
}
