using UnityEngine;
using System;
using System.Linq;

public static class LocalizationUtilities
{
	public static string TryTranslation(this Enum enumValue)
	{
		var attribute = enumValue.GetAttributeOfType<ExplicitLocalizationKeyAttribute>();
		if (attribute != null)
		{
			return TryTranslation(attribute.Key);
		}
		return TryTranslation(enumValue.ToString());
	}

	public static string TryTranslation(this string term)
	{
		if (string.IsNullOrEmpty(term))
		{
			return string.Empty;
		}

		string result;
		if (!I2.Loc.LocalizationManager.TryGetTranslation(term, out result))
		{
			// A missing translation falls back to the last path segment of the term.
			result = CleanUp(term);
		}

		return result;
	}

	public static string CleanUp(this string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return null;
		}

		// Don't convert english to anything!
		if (!Char.IsLetter(s[0]))
		{
			return s;
		}

		int lastslash = s.LastIndexOf('/');
		if (lastslash < 0)
		{
			return s;
		}

		return s.Substring(lastslash + 1);
	}

	public static bool TryTranslation(this string term, out string result)
	{
		bool success = I2.Loc.LocalizationManager.TryGetTranslation(term, out result);
		return success;
	}

	/// <summary>
	/// Returns a properly typed transated timespan string from the input seconds
	/// </summary>
	public static string GetTimespanText(int seconds)
	{
		// Above 180 seconds whole minutes are shown, e.g. 200 gives 3 minutes; 180 and below stay
		// in seconds.
		if (seconds > 180)
		{
			return string.Format(TryTranslation("Misc/MinsFormat"), Mathf.Floor(seconds / 60.0f));
		}

		return string.Format(TryTranslation("Misc/SecondsFormat"), seconds);
	}

	/// <summary>
	/// Returns a properly typed english timespan string from the input seconds, intended mostly for back end use.
	/// </summary>
	public static string GetTimespanTextBasic(int seconds)
	{
		// Above two hours whole hours are shown, e.g. 7300 seconds gives 2 hours.
		if (seconds > 60 * 60 * 2)
		{
			return string.Format("{0} hours", Mathf.Floor(seconds / 60.0f / 60.0f));
		}

		if (seconds > 180)
		{
			return string.Format("{0} mins", Mathf.Floor(seconds / 60.0f));
		}

		return string.Format("{0} seconds", seconds);
	}
}
