/*
 * Loads all localization into one I2 LanguageSource held in a static field, which the other
 * methods use. Initialize runs at load only when a GameManager exists: it calls Refresh, hooks
 * Refresh to game resets and clearing to quit, then has the menu's language picker relist
 * languages. Refresh clears the source and merges the built-in CoreLocalizationData text, then the
 * CSV files of subscribed Steam Workshop items, waiting for Steam client initialization when
 * needed. LoadData normalizes each text before merging it and re-announces the current language.
 */
using UnityEngine;
using System;
using System.IO;
using Steamworks;
using System.Text;

[SDKScript(Full = true)]
public static class HurtLocalizationManager
{
	private static I2.Loc.LanguageSource I2Source;

    [UnityEngine.RuntimeInitializeOnLoadMethod]
	public static void Initialize()
	{
		if (!Singleton<GameManager>.HasInstance())
		{
			return;
		}

		Refresh();

		Singleton<GameManager>.Instance.OnGameReset += Refresh;
		Singleton<GameManager>.Instance.OnQuit += OnQuit;

		if (!Singleton<GameManager>.Instance.HeadlessBuild && Singleton<MainMenuEvents>.HasInstance() && Singleton<MainMenuEvents>.Instance.OptionsMenu.LanguagePickerInstance != null)
		{
			Singleton<MainMenuEvents>.Instance.OptionsMenu.LanguagePickerInstance.RefreshLanguages();
		}
	}

	static void OnQuit()
	{
		if (I2Source)
		{
			I2Source.ClearAllData();
		}
	}

	static void Refresh()
	{
		// I2Source is first assigned here, so LoadData and LoadFromClientMods need Refresh to have
		// run.
		I2Source = Resources.Load<GameObject>("I2Languages").GetComponent<I2.Loc.LanguageSource>();
		I2Source.ClearAllData();

		var data = Resources.Load<HurtLocalizationData>("CoreLocalizationData");
		if (data == null || data.CSVData == null)
		{
			Debug.LogError("Couldn't find any localization embedded in project");
		}
		else
		{
			LoadData(data.CSVData.text);
		}

		if (Singleton<SteamworksManagerClient>.Instance.InitializedClient)
		{
			LoadFromClientMods();
		}
		else
		{
			Singleton<SteamworksManagerClient>.Instance.OnClientInitialized += LoadFromClientMods;
		}
	}

	public static void LoadFromClientMods()
	{
		// Entries past the count that GetSubscribedItems fills stay zero, and the loop visits all
		// 512, hence the zero-id skip.
		var items = new PublishedFileId_t[512];
		SteamUGC.GetSubscribedItems(items, 512);

		for (int i = 0; i < items.Length; i++)
		{
			var item = items[i];

			// Why does this happen
			if (item.m_PublishedFileId == 0)
			{
				continue;
			}

			string path;
			ulong folderSize;
			uint timeStamp;
			uint maxInfoLength = 999u;
			if (!SteamUGC.GetItemInstallInfo(item, out folderSize, out path, maxInfoLength, out timeStamp))
			{
				continue;
			}

            var files = Directory.GetFiles(path, "*.csv", SearchOption.AllDirectories);
			foreach (var file in files)
			{
				LoadData(File.ReadAllText(file));
			}
		}
	}

	public static void LoadData(string csvString)
	{
		// CRLF must be replaced before a lone CR, or "a\r\nb" would become "a\n\nb" with an extra
		// blank row.
		csvString = csvString.Replace("\r\n", "\n");
		csvString = csvString.Replace("\r", "\n");
		csvString = csvString.Replace(",\n", "\n");

		I2Source.Import_CSV(string.Empty, csvString, I2.Loc.eSpreadsheetUpdateMode.Merge, '\t');

		if (Singleton<OptionsManager>.HasInstance() && Singleton<OptionsManager>.Instance.OnLanguageChanged != null)
		{
			// Re-firing the current language lets listeners refresh their text with the newly
			// merged terms.
			Singleton<OptionsManager>.Instance.OnLanguageChanged(Singleton<OptionsManager>.Instance.CurrentOptions.CurrentLanguage);
		}
	}

	public static void DumpLocalization()
	{
		if (!I2Source)
		{
			Debug.LogError("Failed to locate localization source!");
			return;
		}

		var csvData = I2Source.Export_CSV(string.Empty, '\t', true);
		var path = Application.persistentDataPath + "/localizationdump.csv";
		File.WriteAllText(path, csvData, Encoding.UTF8);
		Debug.Log(string.Format("Wrote localization data to " + path));
	}
}
