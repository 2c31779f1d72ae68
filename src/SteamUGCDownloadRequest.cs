/*
 * Tracks one Steam Workshop item from lookup to a local install folder and scene name. The
 * constructor either sends a details query with metadata, handled by QueryCompleted, or goes
 * straight to DownloadWorkshopMap. That method either starts a download, finished by the
 * DownloadItemResult callback, or reads install info at once. Callers poll RefreshProgress,
 * GetProgress and HasCompleted, which read State and the byte counters these callbacks write.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

public class SteamUGCDownloadRequest
{
	public enum EDownloadRequestState
	{
		Querying,
		Downloading,
		Failed,
		Succeeded
	}

	private readonly Callback<DownloadItemResult_t> _downloadItemResult;

	public EDownloadRequestState State;

	public string StatusString;

	public ulong BytesDownloaded;

	public ulong BytesTotal;

	public PublishedFileId_t PublishedFileId;

	private CallResult<SteamUGCQueryCompleted_t> _queryCompleted;

	public string InstallFolder;

	public SteamUGCDetails_t SteamUgcDetails;

	public string Metadata;

	public SteamUGCDownloadRequest(ulong id, bool skipQuery)
	{
		PublishedFileId = new PublishedFileId_t(id);
		if (!skipQuery)
		{
			// The download callback is registered only on this branch, when a query is sent.
			if (_downloadItemResult == null)
			{
				_downloadItemResult = Callback<DownloadItemResult_t>.Create(DownloadItemResult);
			}
			_queryCompleted = CallResult<SteamUGCQueryCompleted_t>.Create(QueryCompleted);
			// Requests details for exactly one item; SetReturnMetadata below makes the reply carry
			// the item's metadata string.
			UGCQueryHandle_t uGCQueryHandle_t = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[1]
			{
				PublishedFileId
			}, 1u);
			SteamUGC.SetReturnMetadata(uGCQueryHandle_t, true);
			SteamAPICall_t hAPICall = SteamUGC.SendQueryUGCRequest(uGCQueryHandle_t);
			StatusString = "Querying Steam Workshop";
			State = EDownloadRequestState.Querying;
			_queryCompleted.Set(hAPICall);
		}
		else
		{
			DownloadWorkshopMap();
		}
	}

	private void QueryCompleted(SteamUGCQueryCompleted_t param, bool bIOFailure)
	{
		if (param.m_unNumResultsReturned != 1)
		{
			Debug.Log("Workshop item doesn't exist");
			StatusString = "Workshop item doesn't exist";
			State = EDownloadRequestState.Failed;
		}
		// Result index 0 is the single requested item; metadata is read into a 999-character
		// buffer and, when present, spares the config.txt lookup later.
		if (!SteamUGC.GetQueryUGCResult(param.m_handle, 0u, out SteamUgcDetails))
		{
			Debug.Log("Getting queried object returned false?");
			State = EDownloadRequestState.Failed;
		}
		else if (!SteamUGC.GetQueryUGCMetadata(param.m_handle, 0u, out Metadata, 999u))
		{
			Debug.Log("Getting queried metadata returned false?");
			State = EDownloadRequestState.Failed;
		}
		else
		{
			DownloadWorkshopMap();
		}
	}

	private void DownloadWorkshopMap()
	{
		SteamUGC.GetItemInstallInfo(PublishedFileId, out ulong _, out string _, 999u, out uint _);
		uint itemState = SteamUGC.GetItemState(PublishedFileId);
		Debug.Log("Workshop " + PublishedFileId + " state flags: " + GetStateFlags(itemState));
		// Starts a download when bit 8 of the state is set or bit 4 is clear; otherwise the item
		// is treated as already on disk and its folder is read directly.
		if ((itemState & 8) != 0 || (itemState & 4) == 0)
		{
			Debug.Log("Initiating download...");
			// The second argument asks for high priority; a true return only means the request was
			// accepted, and DownloadItemResult reports the outcome.
			if (!SteamUGC.DownloadItem(PublishedFileId, true))
			{
				Debug.Log("Download request returned false");
				State = EDownloadRequestState.Failed;
				return;
			}
			State = EDownloadRequestState.Downloading;
			return;
		}
		GetInstallInfo();
	}

	private void GetInstallInfo()
	{
		SteamUGC.GetItemInstallInfo(PublishedFileId, out var _, out InstallFolder, 999u, out var _);
		Debug.Log("Workshop file should be installed to " + InstallFolder);
		// The scene name comes from query metadata when it was fetched, otherwise from SceneName
		// in config.txt inside the install folder; a missing file or unparsable JSON marks the
		// request failed.
		if (Metadata == null)
		{
			string path = InstallFolder + Path.DirectorySeparatorChar + "config.txt";
			if (!File.Exists(path))
			{
				Debug.Log("Missing config file insdie workshop folder");
				State = EDownloadRequestState.Failed;
				return;
			}
			try
			{
				HurtworldLevelWorkshopConfiguration hurtworldLevelWorkshopConfiguration = JsonUtility.FromJson<HurtworldLevelWorkshopConfiguration>(File.ReadAllText(path));
				Metadata = hurtworldLevelWorkshopConfiguration.SceneName;
			}
			catch (Exception)
			{
				Debug.Log("Loading config data from asset bundle failed");
				State = EDownloadRequestState.Failed;
				return;
			}
		}
		State = EDownloadRequestState.Succeeded;
	}

	private string GetStateFlags(uint stateFlags)
	{
		// Joins with commas the names of enum members sharing any bit with the flags; a member
		// equal to zero never matches.
		return string.Join(", ", Enum.GetValues(typeof(EItemState)).Cast<EItemState>().ToList().Where((EItemState x) => ((uint)x & stateFlags) != 0).Select((EItemState x) => x.ToString()).ToArray());
	}

	private void DownloadItemResult(DownloadItemResult_t param)
	{
		// This callback fires for downloads of any item, so results for other IDs are ignored.
		if (param.m_nPublishedFileId == PublishedFileId)
		{
			Debug.Log("Download result callback " + param.m_eResult);
			switch (param.m_eResult)
			{
			case EResult.k_EResultOK:
				State = EDownloadRequestState.Succeeded;
				StatusString = "Download Completed";
				// Succeeded is set first, but GetInstallInfo can still turn it into Failed if the
				// config file is missing or unreadable.
				GetInstallInfo();
				break;
			default:
				State = EDownloadRequestState.Failed;
				Debug.Log("Download failed " + param.m_eResult);
				StatusString = param.m_eResult.ToString();
				break;
			}
		}
	}

	public void RefreshProgress()
	{
		if (State == EDownloadRequestState.Downloading)
		{
			SteamUGC.GetItemDownloadInfo(PublishedFileId, out BytesDownloaded, out BytesTotal);
			// Keeps GetProgress from dividing by zero before Steam reports a size; progress then
			// reads 0.
			if (BytesTotal == 0)
			{
				BytesTotal = 1uL;
			}
			// Integer division drops the remainder before formatting, e.g. 1,536,000 bytes shows
			// as 1500.00.
			StatusString = string.Format("Downloading Map {0:F}/{1:F}kb", BytesDownloaded / 1024, BytesTotal / 1024);
		}
	}

	public float GetProgress()
	{
		// Uses the counters from the last RefreshProgress; before any refresh both are 0 and the
		// float division yields NaN.
		return (float)BytesDownloaded / (float)BytesTotal;
	}

	public bool HasCompleted()
	{
		return State == EDownloadRequestState.Failed || State == EDownloadRequestState.Succeeded;
	}
}
