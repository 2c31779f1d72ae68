/*
 * Keeps favourite servers as a map from address to display name, read from a tab-separated text
 * file on first access. The whole file is written back after every add and after every remove that
 * found the address. Lookups and edits ignore null or empty addresses, and file errors are logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's favourite servers, kept as "address&lt;TAB&gt;name" lines in a file under the
/// persistent data path. Addresses are the key.
/// </summary>
public static class ServerFavoriteManager
{
	private const string FileName = "FavouriteServers.txt";

	private static Dictionary<string, string> _favourites;

	private static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, FileName); }
	}

	private static Dictionary<string, string> Favourites
	{
		get
		{
			if (_favourites == null)
			{
				_favourites = Load();
			}
			return _favourites;
		}
	}

	public static void AddFavourite(string serverName, string address)
	{
		if (string.IsNullOrEmpty(address))
		{
			return;
		}
		Favourites[address] = serverName ?? string.Empty;
		Save();
	}

	public static void RemoveFavourite(string address)
	{
		if (string.IsNullOrEmpty(address))
		{
			return;
		}
		if (Favourites.Remove(address))
		{
			Save();
		}
	}

	public static bool IsFavourite(string address)
	{
		return !string.IsNullOrEmpty(address) && Favourites.ContainsKey(address);
	}

	private static Dictionary<string, string> Load()
	{
		var result = new Dictionary<string, string>();
		try
		{
			if (!File.Exists(FilePath))
			{
				return result;
			}
			foreach (string line in File.ReadAllLines(FilePath))
			{
				// A line without a tab becomes an address with an empty name; a line with an empty
				// address is skipped, and a repeated address keeps its last name.
				int tab = line.IndexOf('\t');
				string address = tab < 0 ? line : line.Substring(0, tab);
				if (address.Length > 0)
				{
					result[address] = tab < 0 ? string.Empty : line.Substring(tab + 1);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to read favourite servers: " + e.Message);
		}
		return result;
	}

	private static void Save()
	{
		try
		{
			var lines = new List<string>(Favourites.Count);
			foreach (KeyValuePair<string, string> pair in Favourites)
			{
				// Tabs and newlines in names become spaces, so each entry stays on one line and
				// its first tab still splits address from name.
				lines.Add(pair.Key + "\t" + pair.Value.Replace('\t', ' ').Replace('\n', ' '));
			}
			File.WriteAllLines(FilePath, lines.ToArray());
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to write favourite servers: " + e.Message);
		}
	}
}
