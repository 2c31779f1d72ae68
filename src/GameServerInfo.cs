using Steamworks;

/// <summary>
/// A server-browser entry built from a Steam server list response. The rules query fills the wipe
/// times, reported player count and queue size later (-1 while unknown).
/// </summary>
public class GameServerInfo : IServerListEntry
{
	private gameserveritem_t _details;

	public bool Official { get; set; }

	public bool Favourite { get; set; }

	public bool Active { get; set; }

	public bool Updated { get; set; }

	public int LastWipe { get; set; } = -1;

	public int NextWipe { get; set; } = -1;

	public int ReportedPlayers { get; set; } = -1;

	public bool Featured { get; set; }

	public int QueueSize { get; set; } = -1;

	public GameServerInfo(gameserveritem_t details)
	{
		UpdateInfo(details);
		Favourite = ServerFavoriteManager.IsFavourite(GetConnectionAddressString());
	}

	public CSteamID GetSteamID()
	{
		return _details == null ? default(CSteamID) : _details.m_steamID;
	}

	public void UpdateInfo(gameserveritem_t details)
	{
		_details = details;
		if (details != null && Singleton<ServerManager>.HasInstance())
		{
			string address = GetConnectionAddressString();
			Official = Singleton<ServerManager>.Instance.IsOfficial(address);
			Featured = Singleton<ServerManager>.Instance.IsFeatured(address);
		}
	}

	public int GetServerVersion()
	{
		return _details == null ? 0 : _details.m_nServerVersion;
	}

	public string GetConnectionAddressString()
	{
		return _details == null ? string.Empty : _details.m_NetAdr.GetConnectionAddressString();
	}

	public bool IsValid()
	{
		return _details != null && _details.m_NetAdr.GetIP() != 0;
	}

	public string GetServerName()
	{
		return _details == null ? string.Empty : _details.GetServerName();
	}

	/// <summary>
	/// The player count from the server's rules when known, otherwise the count Steam reported.
	/// </summary>
	public int GetPlayers()
	{
		if (ReportedPlayers >= 0)
		{
			return ReportedPlayers;
		}
		return _details == null ? -1 : _details.m_nPlayers;
	}

	public string GetMap()
	{
		return _details == null ? string.Empty : _details.GetMap();
	}

	public int GetPing()
	{
		return _details == null ? -1 : _details.m_nPing;
	}

	public int GetMaxPlayers()
	{
		return _details == null ? 0 : _details.m_nMaxPlayers;
	}

	public servernetadr_t? GetNetworkInfo()
	{
		return _details == null ? (servernetadr_t?)null : _details.m_NetAdr;
	}
}
