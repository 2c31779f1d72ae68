/*
 * Turns a tab-separated text asset into a tree of localization term paths and keeps that tree
 * across Unity serialization. GetTerms builds the cache on demand from CSVData through
 * UpdateTerms, which keeps the first column of each nonblank line as a slash-separated path.
 * Before serialization the tree is flattened into TermsFlat, and after deserialization it is
 * rebuilt from that list. After proxy resolution the raw text is also handed to
 * HurtLocalizationManager.LoadData.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[SDKScript(Full = true),CreateAssetMenu(menuName = "Assets/Localization Data")]
public class HurtLocalizationData : HurtDataBaseScriptableObject, ISerializationCallbackReceiver, IPostProxyResolutionCallback, IHurtDBYAMLDumpInManifest
{
	private static readonly string[] RowSplitStrings = { "\n", "\r", "\r\n" };
	private static readonly string[] ColumnSplitStrings = { "\t" };

	public TextAsset CSVData;

	[System.NonSerialized]
	public TermCollection TermCache  = new TermCollection();

	public List<string> TermsFlat = new List<string>();

	public TermCollection GetTerms(bool forceReload=false)
	{
		if (CSVData == null)
		{
			return null;
		}

		// An empty cache counts as not loaded, so a text with no terms is parsed again on every
		// call.
		if (TermCache != null && TermCache.Count > 0 && !forceReload)
		{
			return TermCache;
		}

		TermCache = new TermCollection();

		if (CSVData != null)
		{
			UpdateTerms(CSVData.text);
		}

		return TermCache;
	}

	public void UpdateTerms(string csvString)
	{
		TermCache.Clear();

		var count = csvString.Length;
		int start = 0;

		var sb = new StringBuilder();

		for (int i = 0; i < count; i++)
		{
			char c = csvString[i];

			switch (c)
			{
				case '\n':
				case '\r':
					break;
				default:
					if (i != count - 1)
					{
						continue;
					}
					break;
			}

			var l = start;
			// A '\n' right after the break is skipped so that CRLF ends one line: for "ab\r\ncd",
			// i=2 gives l=0, length=2 ("ab") and start=4.
			start = (i + 1 == count || csvString[i + 1] != '\n') ? (i + 1) : (i + 2);
			// The break character is left out, but the last character of the text is kept, since
			// there it is not a break.
			var length = (c == '\n' || c == '\r') ? i - l : i + 1 - l;
			// The loop increment then moves to start, so the first character of each
			// following line is examined as well.
			i = start - 1;

			// No text on this line
			if (length == 0)
			{
				continue;
			}

			sb.Length = 0;
			sb.Append(csvString, l, length);
			string line = sb.ToString();

			// No text
			if (string.IsNullOrEmpty(line))
			{
				continue;
			}

			var tabIdx = line.IndexOf('\t');
			// Handle weird edge case, empty path keys, for formatting ONLY, we don't use these, ignore anything riht of a tab
			if (tabIdx != -1)
			{
				line = line.Substring(0, tabIdx);
			}
			
			TermCache.AddFormatted(line);
		}
	}

	public void OnBeforeSerialize()
	{
		if (TermCache != null)
		{
			TermsFlat.Clear();
			// With an empty lead, root terms come out as "/term", and AddFormatted drops that
			// empty segment when reading them back.
			TermCache.Flatten(TermsFlat, string.Empty);
		}
	}

	public void AddTermToCSV(string term, string english)
	{

	}

	public void OnAfterDeserialize()
	{
		TermCache = new TermCollection(TermsFlat);
	}

	public void OnPostProxyResolution()
	{
		if (CSVData != null)
		{
			Debug.Log("Loading localization stuff " + name);
			HurtLocalizationManager.LoadData(CSVData.text);
		}
	}
}
