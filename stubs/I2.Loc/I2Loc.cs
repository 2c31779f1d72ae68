// Stand-in for I2 Localization (I2.Loc, localisation library): no language source is registered, so lookups find
// nothing and callers fall back to their own text; the current language and imported CSV data are kept as set.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode
	{
		None,
		Replace,
		Merge,
		AddNewTerms,
	}

	public static class LocalizationManager
	{
		public static string CurrentLanguage { get; set; } = "English";

		public static bool TryGetTranslation(string Term, out string Translation)
		{
			Translation = null;
			return false;
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true) { return new List<string>(); }

		public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true) { return false; }
	}

	public class LanguageSource : MonoBehaviour
	{
		private readonly List<string> _csv = new List<string>();

		public void ClearAllData() { _csv.Clear(); }

		public string Import_CSV(string Category, string CSVstring, eSpreadsheetUpdateMode UpdateMode = eSpreadsheetUpdateMode.Replace, char Separator = ',')
		{
			if (UpdateMode == eSpreadsheetUpdateMode.Replace) _csv.Clear();
			_csv.Add(CSVstring);
			return string.Empty;
		}

		public string Export_CSV(string Category, char Separator = ',', bool specializationsAsRows = true)
		{
			return string.Join("\n", _csv);
		}
	}
}
