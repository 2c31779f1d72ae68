// Stand-in for Steamworks.NET callback/result structs (Steam service): the fields src reads.
namespace Steamworks
{
	/// <summary>
	/// Steamworks.NET's DownloadItemResult_t also carries m_unAppID, which this stub leaves out.
	/// </summary>
	public struct DownloadItemResult_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public EResult m_eResult;
	}

	public struct SteamUGCQueryCompleted_t
	{
		public UGCQueryHandle_t m_handle;
		public EResult m_eResult;
		public uint m_unNumResultsReturned;
	}

	public struct GameRichPresenceJoinRequested_t
	{
		public string m_rgchConnect;
	}

	public struct GameServerChangeRequested_t
	{
		public string m_rgchServer;
	}

	public struct SteamServersConnected_t
	{
	}

	public struct SteamServerConnectFailure_t
	{
		public EResult m_eResult;
	}

	public struct SteamServersDisconnected_t
	{
		public EResult m_eResult;
	}

	public struct ValidateAuthTicketResponse_t
	{
		public CSteamID m_SteamID;
		public EAuthSessionResponse m_eAuthSessionResponse;
		public CSteamID m_OwnerSteamID;
	}

	public struct GetAuthSessionTicketResponse_t
	{
		public HAuthTicket m_hAuthTicket;
		public EResult m_eResult;
	}
}
