/*
 * Server browser entry holding list flags, wipe times, reported players and queue size, updated
 * from Steamworks gameserveritem_t details, and reporting name, map, ping, player counts, version,
 * address and validity.
 */
using Steamworks;

public interface IServerListEntry
{
	bool Official { get; set; }

	bool Favourite { get; set; }

	bool Active { get; set; }

	bool Updated { get; set; }

	int LastWipe { get; set; }

	int NextWipe { get; set; }

	int ReportedPlayers { get; set; }

	bool Featured { get; set; }

	int QueueSize { get; set; }

	CSteamID GetSteamID();

	void UpdateInfo(gameserveritem_t details);

	int GetServerVersion();

	string GetConnectionAddressString();

	bool IsValid();

	string GetServerName();

	int GetPlayers();

	string GetMap();

	int GetPing();

	int GetMaxPlayers();

	servernetadr_t? GetNetworkInfo();
}
