/*
 * Holds two sets of banned Steam IDs: a local set read from and written to banlist.txt, one ID per
 * line, and a global set fetched from the master server every 120 seconds. IsBanned reports a ban
 * if either set has the ID. AddBan and RemoveBan change only the local set and rewrite the whole
 * file right away. Start creates the global set before loading, so IsBanned can check both.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using uLink;
using Random = UnityEngine.Random;

public class BanManager : Singleton<BanManager>
{
    private string _banlistPath = "banlist.txt";
    private HashSet<ulong> _bans;
    private HashSet<ulong> _globalBans;

    public void Start()
    {
        _globalBans = new HashSet<ulong>();
        Load();
        StartCoroutine(UpdateGlobalBans());
    }

    private IEnumerator UpdateGlobalBans()
    {
        while (true)
        {
            MasterServerInterface.ReqGetGlobalBanList req = new MasterServerInterface.ReqGetGlobalBanList();
            // Waits for the master server request to finish before reading Success or BanList.
            yield return StartCoroutine(MasterServerInterface.GetGlobalBanlist(req));
            // A failed fetch keeps the last fetched global list in use until the next attempt.
            if (!req.Success)
            {
                Debug.LogError("Failed to fetch global ban list!");
                yield return new WaitForSeconds(120);
                continue;
            }
            // A successful fetch replaces the whole global set rather than adding to it.
            _globalBans.Clear();
            var addresses = req.BanList.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            for (var index = 0; index < addresses.Length; index++)
            {
                try
                {
                    // Only the first space-separated token of each CRLF-separated line is parsed;
                    // any line that throws is silently dropped.
                    string[] split = addresses[index].Split(' ');
                    _globalBans.Add(ulong.Parse(split[0]));
                }
                catch (System.Exception) { }
            }
            yield return new WaitForSeconds(120);
        }
    }

    /// <summary>
    /// A missing file leaves an empty local set, and lines that don't parse as a ulong are skipped.
    /// </summary>
    public void Load()
    {
        _bans = new HashSet<ulong>();
        
        if (File.Exists(_banlistPath))
        {
            var reader = new StreamReader(_banlistPath);
            while (!reader.EndOfStream)
            {
                var data = reader.ReadLine();
                ulong guid;
                if (ulong.TryParse(data, out guid))
                {
                    _bans.Add(guid);
                }
            }
            reader.Close();
        }
    }

    public void Save()
    {
        // WriteAllLines overwrites the file with the current local set.
        File.WriteAllLines(_banlistPath, _bans.Select(x => x.ToString()).ToArray());
        if (!File.Exists(_banlistPath))
        {
            Debug.LogError("Failed to save Banlist!");
        }
    }

    public bool IsBanned(ulong steamId)
    {
        return _bans.Contains(steamId) || _globalBans.Contains(steamId);
    }

    public void AddBan(ulong guid)
    {
        _bans.Add(guid);
        Save();
    }

    /// <summary>
    /// Returns false when the ID wasn't in the local set but saves anyway; global bans can't be
    /// removed here.
    /// </summary>
    public bool RemoveBan(ulong guid)
    {
        var removed = _bans.Remove(guid);
        Save();
        return removed;
    }
}
