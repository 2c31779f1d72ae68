/*
 * Fetches one Steam Workshop item for a game server and tracks its progress in public fields that
 * a caller polls. The constructor either queries the item's details and metadata first, or skips
 * straight to checking its install state. From there it downloads the item when it is missing or
 * outdated, and finally reads the install folder. Results arrive through Steam callbacks, so these
 * must keep running while the caller calls RefreshProgress for byte counts. The caller waits until
 * HasCompleted is true before reading InstallFolder and Metadata, which holds the scene name.
 */
using Steamworks;
using System;
using System.Linq;
using UnityEngine;

public class SteamGameServerUGCDownloadRequestServer
{
    public enum EDownloadRequestState
    {
        Querying,
        Downloading,
        Failed,
        Succeeded,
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
    /// <summary>
    /// Scene name: either the Workshop metadata from the query, or SceneName from the item's
    /// config.txt.
    /// </summary>
    public string Metadata;

    public SteamGameServerUGCDownloadRequestServer(ulong id, bool skipQuery)
    {
        PublishedFileId = new PublishedFileId_t(id);
        if (!skipQuery)
        {
            if (_downloadItemResult == null)
            {
                _downloadItemResult = Callback<DownloadItemResult_t>.CreateGameServer(DownloadItemResult);
            }

            _queryCompleted = CallResult<SteamUGCQueryCompleted_t>.Create(QueryCompleted);
            // Queries details for this single id only; QueryCompleted relies on getting exactly
            // one result back.
            var query = SteamGameServerUGC.CreateQueryUGCDetailsRequest(new[] { PublishedFileId }, 1);
            SteamGameServerUGC.SetReturnMetadata(query, true);
            SteamAPICall_t call = SteamGameServerUGC.SendQueryUGCRequest(query);
            StatusString = "Querying Steam Workshop";
            State = EDownloadRequestState.Querying;
            _queryCompleted.Set(call);
        }
        else
        {
            DownloadWorkshopMap();
        }
    }

    private void QueryCompleted(SteamUGCQueryCompleted_t param, bool bioFailure)
    {
        // One id was requested, so any count other than one means the item was not found.
        if (param.m_unNumResultsReturned != 1)
        {
            Debug.Log("Workshop item doesn't exist");
            StatusString = "Workshop item doesn't exist";
            State = EDownloadRequestState.Failed;
            return;
        }

        if (!SteamGameServerUGC.GetQueryUGCResult(param.m_handle, 0, out SteamUgcDetails))
        {
            Debug.Log("Getting queried object returned false?");
            State = EDownloadRequestState.Failed;
            return;
        }

        if (!SteamGameServerUGC.GetQueryUGCMetadata(param.m_handle, 0, out Metadata, 999))
        {
            Debug.Log("Getting queried metadata returned false?");
            State = EDownloadRequestState.Failed;
            return;
        }
        Debug.Log(param.m_unNumResultsReturned);
        DownloadWorkshopMap();
    }

    private void DownloadWorkshopMap()
    {
        var stateFlags = SteamGameServerUGC.GetItemState(PublishedFileId);
        Debug.Log("Workshop " + PublishedFileId + " state flags: " + GetStateFlags(stateFlags));

        // Downloads when Steam flags the item as needing an update or as not installed. For
        // example, flags with Installed set and NeedsUpdate clear go straight to reading the
        // install info.
        if ((stateFlags & (uint)EItemState.k_EItemStateNeedsUpdate) != 0 ||
            (stateFlags & (uint)EItemState.k_EItemStateInstalled) == 0)
        {
            Debug.Log("Initiating download...");

            // The second argument asks for a high-priority download. If the call is refused, the
            // existing install info is read instead of waiting for a download result.
            bool callSuccessful = SteamGameServerUGC.DownloadItem(PublishedFileId, true);
            if (!callSuccessful)
            {
                GetInstallInfo();
            }
            else
            {
                State = EDownloadRequestState.Downloading;
            }
        }
        else
        {
            GetInstallInfo();
            Debug.Log("Item is upto date");
        }
    }

    private void GetInstallInfo()
    {
        uint itemFlagsinternal;
        ulong sizeOnDisk;
        if (!SteamGameServerUGC.GetItemInstallInfo(PublishedFileId, out sizeOnDisk, out InstallFolder, 999, out itemFlagsinternal))
        {
            Debug.Log("Retrieving item install folder failed");
        }

        Debug.Log("Workshop file should be installed to " + InstallFolder);

        // Metadata is still null when the query was skipped, so the scene name comes from
        // config.txt in the install folder. A missing file or unparsable JSON fails the request.
        if (Metadata == null)
        {
            string path = InstallFolder + System.IO.Path.DirectorySeparatorChar + "config.txt";
            if (!System.IO.File.Exists(path))
            {
                Debug.Log("Missing config file insdie workshop folder");
                State = EDownloadRequestState.Failed;
                return;
            }

            try
            {
                var config = JsonUtility.FromJson<HurtworldLevelWorkshopConfiguration>(System.IO.File.ReadAllText(path));
                Metadata = config.SceneName;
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
        // Joins the names of all enum members whose bits are set in the flags, for logging; a
        // zero-valued member never matches.
        return string.Join(", ",
                ((EItemState[])Enum.GetValues(typeof(EItemState))).ToList()
                    .Where(x => (((int)x & stateFlags) != 0))
                    .Select(x => x.ToString())
                    .ToArray());
    }

    private void DownloadItemResult(DownloadItemResult_t param)
    {
        // The callback fires for downloads of other items too, so results for any other id are
        // ignored.
        if (param.m_nPublishedFileId != PublishedFileId)
        {
            Debug.Log("Download finished with wrong item: expected " + PublishedFileId + ", got " + param.m_nPublishedFileId);
            return;
        }
        Debug.Log("Download result callback " + param.m_eResult);

        if (param.m_eResult == EResult.k_EResultOK)
        {
            State = EDownloadRequestState.Succeeded;
            StatusString = "Download Completed";
            // Succeeded is set first, but GetInstallInfo can still change it to Failed if the
            // config file is missing or unreadable.
            GetInstallInfo();
        }
        else
        {
            State = EDownloadRequestState.Failed;
            Debug.Log("Download failed " + param.m_eResult);
            StatusString = param.m_eResult.ToString();
        }
    }

    public void RefreshProgress()
    {
        if (State == EDownloadRequestState.Downloading)
        {
            SteamGameServerUGC.GetItemDownloadInfo(PublishedFileId, out BytesDownloaded, out BytesTotal);

            // Keeps GetProgress from dividing by zero while Steam reports no size yet.
            if (BytesTotal == 0)
            {
                BytesTotal = 1;
            }

            // Integer division truncates to whole kilobytes before formatting, e.g. 1536 bytes
            // shows as 1.00.
            StatusString = string.Format("Downloading Map {0:F}/{1:F}kb", BytesDownloaded / 1024, BytesTotal / 1024);
        }
    }

    public float GetProgress()
    {
        return BytesDownloaded / (float)BytesTotal;
    }

    public bool HasCompleted()
    {
        return State == EDownloadRequestState.Failed || State == EDownloadRequestState.Succeeded;
    }
}
