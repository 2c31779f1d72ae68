// Stand-in for Steamworks.NET SteamUGC/SteamGameServerUGC (Steam workshop service): nothing is subscribed or
// installed, queries complete with no results and downloads are refused, so workshop requests report failure.
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUGC
	{
		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) { return 0; }
		public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return 0; }
		public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) { return false; }

		public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
		{
			punBytesDownloaded = 0;
			punBytesTotal = 0;
			return false;
		}

		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			punSizeOnDisk = 0;
			pchFolder = null;
			punTimeStamp = 0;
			return false;
		}

		public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
		{
			return UgcQueries.Create();
		}

		/// <summary>
		/// The flag is ignored; no query here returns metadata either way.
		/// </summary>
		public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata) { return true; }
		public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return UgcQueries.Send(handle); }

		public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
		{
			pDetails = new SteamUGCDetails_t { m_eResult = EResult.k_EResultFail };
			return false;
		}

		public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
		{
			pchMetadata = null;
			return false;
		}

		/// <summary>
		/// Both report success but keep nothing; in Steam the value is recorded on the update
		/// handle and sent when the item update is submitted.
		/// </summary>
		public static bool SetItemMetadata(UGCUpdateHandle_t handle, string pchMetaData) { return true; }
		public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return true; }
	}

	public static class SteamGameServerUGC
	{
		public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return 0; }
		public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) { return false; }

		public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
		{
			return SteamUGC.GetItemDownloadInfo(nPublishedFileID, out punBytesDownloaded, out punBytesTotal);
		}

		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			return SteamUGC.GetItemInstallInfo(nPublishedFileID, out punSizeOnDisk, out pchFolder, cchFolderSize, out punTimeStamp);
		}

		public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
		{
			return UgcQueries.Create();
		}

		public static bool SetReturnMetadata(UGCQueryHandle_t handle, bool bReturnMetadata) { return true; }
		public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return UgcQueries.Send(handle); }

		public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
		{
			return SteamUGC.GetQueryUGCResult(handle, index, out pDetails);
		}

		public static bool GetQueryUGCMetadata(UGCQueryHandle_t handle, uint index, out string pchMetadata, uint cchMetadatasize)
		{
			return SteamUGC.GetQueryUGCMetadata(handle, index, out pchMetadata, cchMetadatasize);
		}
	}

	internal static class UgcQueries
	{
		internal static UGCQueryHandle_t Create()
		{
			// Every query gets the same default handle, whereas Steam gives each created query its
			// own handle.
			return new UGCQueryHandle_t();
		}

		// The query completes with no results: the workshop can't be reached.
		internal static SteamAPICall_t Send(UGCQueryHandle_t handle)
		{
			return CallbackDispatcher.PostCallResult(new SteamUGCQueryCompleted_t
			{
				m_handle = handle,
				m_eResult = EResult.k_EResultNoConnection,
				m_unNumResultsReturned = 0
			});
		}
	}
}
