using Steamworks;

// Token: 0x02000513 RID: 1299
public interface IServerListEntry
{
	// Token: 0x17000422 RID: 1058
	// (get) Token: 0x06001EF7 RID: 7927
	// (set) Token: 0x06001EF8 RID: 7928
	bool Official { get; set; }

	// Token: 0x17000423 RID: 1059
	// (get) Token: 0x06001EF9 RID: 7929
	// (set) Token: 0x06001EFA RID: 7930
	bool Favourite { get; set; }

	// Token: 0x17000424 RID: 1060
	// (get) Token: 0x06001EFB RID: 7931
	// (set) Token: 0x06001EFC RID: 7932
	bool Active { get; set; }

	// Token: 0x17000425 RID: 1061
	// (get) Token: 0x06001EFD RID: 7933
	// (set) Token: 0x06001EFE RID: 7934
	bool Updated { get; set; }

	// Token: 0x17000426 RID: 1062
	// (get) Token: 0x06001EFF RID: 7935
	// (set) Token: 0x06001F00 RID: 7936
	int LastWipe { get; set; }

	// Token: 0x17000427 RID: 1063
	// (get) Token: 0x06001F01 RID: 7937
	// (set) Token: 0x06001F02 RID: 7938
	int NextWipe { get; set; }

	// Token: 0x17000428 RID: 1064
	// (get) Token: 0x06001F03 RID: 7939
	// (set) Token: 0x06001F04 RID: 7940
	int ReportedPlayers { get; set; }

	// Token: 0x17000429 RID: 1065
	// (get) Token: 0x06001F05 RID: 7941
	// (set) Token: 0x06001F06 RID: 7942
	bool Featured { get; set; }

	// Token: 0x1700042A RID: 1066
	// (get) Token: 0x06001F07 RID: 7943
	// (set) Token: 0x06001F08 RID: 7944
	int QueueSize { get; set; }

	// Token: 0x06001F09 RID: 7945
	CSteamID GetSteamID();

	// Token: 0x06001F0A RID: 7946
	void UpdateInfo(gameserveritem_t details);

	// Token: 0x06001F0B RID: 7947
	int GetServerVersion();

	// Token: 0x06001F0C RID: 7948
	string GetConnectionAddressString();

	// Token: 0x06001F0D RID: 7949
	bool IsValid();

	// Token: 0x06001F0E RID: 7950
	string GetServerName();

	// Token: 0x06001F0F RID: 7951
	int GetPlayers();

	// Token: 0x06001F10 RID: 7952
	string GetMap();

	// Token: 0x06001F11 RID: 7953
	int GetPing();

	// Token: 0x06001F12 RID: 7954
	int GetMaxPlayers();

	// Token: 0x06001F13 RID: 7955
	servernetadr_t? GetNetworkInfo();
}
