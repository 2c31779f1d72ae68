using System;
using System.Collections;
using UnityEngine;

public class MasterServerInterface
{
	private static UrlBuilder _urlBuilder;

	public static string MasterServerURL = "http://master.example/api/Game/";
	public static string MasterServerClientURL = "http://master.example/api/Client/";

	/// <summary>
	/// Base for request objects: Success starts true and only Fail clears it, so a request that
	/// never fails reads as successful.
	/// </summary>
	public class ReqObjBase
	{
		public string Message;
		public bool Success = true;

		public void Fail(string message)
		{
			Message = message;
			Success = false;
		}

	}

	public class ReqObjRefreshGame : ReqObjBase
	{
		public Guid PublicGameId;
		public MasterServerDataModel.GameRecord Game;
	}

	public class ReqObjListGames : ReqObjBase
	{
		public System.Collections.Generic.List<MasterServerDataModel.GameRecord> Games;
		public int SecondsSinceUpdate = 120;
	}

	public class ReqObjCreateGame : ReqObjBase
	{
		public MasterServerDataModel.CreateGameResult Result;
	}

	public class ReqObjUpdateGame : ReqObjBase
	{
		public Guid? ExistingGameId;

		public Guid? GameId;
		public string GameName;

		public int Port;

		public string Map;
		public int MaxPlayers;
		public int Mode;
		public int Tag;
		public bool HasPassword;
		public int Version;
	}

	public class ReqObjCloseGame : ReqObjBase
	{
		public Guid? GameId;
	}

	public class ReqObjDisconnectedPlayer : ReqObjBase
	{
		public Guid? PlayerId;
		public Guid? GameId;
	}

	public class ReqObjHeartBeat : ReqObjBase
	{
		public Guid GameId;
		public int PlayerCount;

		public MasterServerDataModel.HeartBeatResult Output;
	}
	public class ReqObjJoinPlayer : ReqObjBase
	{
		public Guid PlayerId;
		public Guid GameId;
		public Guid Challenge;
		public string Response;

		public bool ValidPlayer;
		public string InvalidMessage;
		public bool IsAdmin;
	}
	public class ReqGetChangelog : ReqObjBase
	{
		public string ChangeLog;
	}
	public class ReqGetOfficialServers : ReqObjBase
	{
		public string ServerList;
	}
	public class ReqGetGlobalBanList : ReqObjBase
	{
		public string BanList;
	}
	public class ReqGetBannedWords : ReqObjBase
	{
		public string BannedWords;
	}

	public class ReqGetFeaturedServers : ReqObjBase
	{
		public string FeaturedServers;
	}
	public class ReqGetServerWeights : ReqObjBase
	{
		public string ServerWeights;
	}
	public class ReqGetBlacklistedServers : ReqObjBase
	{
		public string Blacklist;
	}

	/// <summary>
	/// Creates one builder on first use and shares it with all callers; SetBaseURL resets it for
	/// each URL.
	/// </summary>
	private static UrlBuilder GetUrlBuilder()
	{
		if (_urlBuilder == null)
		{
			_urlBuilder = new UrlBuilder();
		}

		return _urlBuilder;
	}

	public static IEnumerator CloseGame(ReqObjCloseGame data)
	{
		// The URL becomes a string before the first yield, so coroutines sharing the builder never
		// interleave their appends. GameId goes through the object overload and is appended
		// unescaped; a null GameId appends nothing, which leaves a trailing gameId=.
		var url = GetUrlBuilder().SetBaseURL(MasterServerURL + "Close")
			.AddQueryParam("gameId", data.GameId)
			.ToString();
		var wwwClose = GET(url);

		// Yielding a WWW suspends the coroutine until the download finishes.
		yield return wwwClose;

		// Only the error is checked; the response body is not read.
		if (wwwClose.error != null)
		{
			data.Fail("Failed to deregister with master server message:" + wwwClose.error);
		}
	}

	public static IEnumerator DisconnectedPlayer(ReqObjDisconnectedPlayer data)
	{
		// Produces the base followed by DisconnectPlayer/?playerId=<id>&gameId=<id>, because
		// EnsureQuery writes ? before the first pair and & before each later one.
		var url = GetUrlBuilder().SetBaseURL(MasterServerURL + "DisconnectPlayer/")
			.AddQueryParam("playerId", data.PlayerId)
			.AddQueryParam("gameId", data.GameId)
			.ToString();
		var wwwDisconnect = GET(url);

		yield return wwwDisconnect;

		if (wwwDisconnect.error != null)
		{
			data.Fail("Failed to disconnect player with master server: " + wwwDisconnect.error);
		}
	}

	public static IEnumerator GetChangelog(ReqGetChangelog data)
	{
		// A fixed file fetched without query parameters; the list downloads below follow the same
		// pattern.
		var wwwGetChangelog = GET(@"http://files.example/files/changelog.txt");
		yield return wwwGetChangelog;

		if (wwwGetChangelog.error != null)
		{
			data.Fail("Failed to get changelog: " + wwwGetChangelog.error);
		}
		else
		{
			// Reading the text is wrapped so that an exception turns into a failed request instead
			// of ending the coroutine with an error.
			try
			{
				var response = wwwGetChangelog.text;
				data.ChangeLog = response;
			}
			catch (Exception ex)
			{
				data.Fail("Failed to get changelog: " + wwwGetChangelog.text + " " + ex.Message);
			}
		}
	}

	public static IEnumerator GetFeaturedServers(ReqGetFeaturedServers data)
	{
		var wwwFeaturedServers = GET(@"http://files.example/files/featuredservers.txt");
		yield return wwwFeaturedServers;

		if (wwwFeaturedServers.error != null)
		{
			data.Fail("Failed to get featured servers: " + wwwFeaturedServers.error);
		}
		else
		{
			try
			{
				var response = wwwFeaturedServers.text;
				data.FeaturedServers = response;
			}
			catch (Exception ex)
			{
				data.Fail("Failed to get featured servers: " + wwwFeaturedServers.text + " " + ex.Message);
			}
		}
	}

	public static IEnumerator GetOfficialServerList(ReqGetOfficialServers data)
	{
		var www = GET(@"http://files.example/files/officialservers.txt");
		yield return www;

		if (www.error != null)
		{
			data.Fail("Failed to get official server list: " + www.error);
		}
		else
		{
			try
			{
				var response = www.text;
				data.ServerList = response;
			}
			catch (Exception ex)
			{
				data.Fail("Failed to get official server list: " + www.text + " " + ex.Message);
			}
		}
	}


	public static IEnumerator GetGlobalBanlist(ReqGetGlobalBanList data)
	{
		var wwwBanlist = GET(@"http://files.example/files/globalbans.txt");
		yield return wwwBanlist;

		if (wwwBanlist.error != null)
		{
			data.Fail("Failed to get banlist: " + wwwBanlist.error);
		}
		else
		{
			try
			{
				var response = wwwBanlist.text;

				data.BanList = response;

			}
			catch (Exception ex)
			{
				data.Fail("Failed to get banlist: " + wwwBanlist.text + " " + ex.Message);
			}
		}
	}

	public static IEnumerator GetBannedWords(ReqGetBannedWords data)
	{
		var wwwBanlist = GET(@"http://files.example/files/bannedwords.txt");
		yield return wwwBanlist;

		if (wwwBanlist.error != null)
		{
			data.Fail("Failed to get banned words: " + wwwBanlist.error);
		}
		else
		{
			try
			{
				var response = wwwBanlist.text;
				data.BannedWords = response;
			}
			catch (Exception ex)
			{
				data.Fail("Failed to get banned words: " + wwwBanlist.text + " " + ex.Message);
			}
		}
	}

	public static IEnumerator GetServerBlacklist(ReqGetBlacklistedServers data)
	{
		var wwwBlacklist = GET(@"http://files.example/files/serverblacklist.txt");
		yield return wwwBlacklist;

		if (wwwBlacklist.error != null)
		{
			data.Fail("Failed to get blacklist: " + wwwBlacklist.error);
		}
		else
		{
			try
			{
				var response = wwwBlacklist.text;

				data.Blacklist = response;
			}
			catch (Exception ex)
			{
				data.Fail("Failed to get blacklist: " + wwwBlacklist.text + " " + ex.Message);
			}
		}
	}

	/// <summary>
	/// Sends the bytes as the raw request body, which makes the WWW a POST.
	/// </summary>
	public static WWW POST(string url, byte[] data)
	{
		var www = new WWW(url, data);
		return www;
	}

	public static WWW GET(string url)
	{
		// Constructing a WWW starts the request at once; the caller only waits on it.
		var www = new WWW(url);
		return www;
	}

	public static WWW POST(string url, string key, string value)
	{
		// Sends one form field, which WWWForm encodes as the request body.
		var form = new WWWForm();
		form.AddField(key, value);
		var www = new WWW(url, form);
		return www;
	}

	public static int PingServer(Guid _guid)
	{
		// Returns a random integer from 50 to 999, because Unity's integer Range excludes the
		// maximum.
		return UnityEngine.Random.Range(50, 1000);
	}
}
