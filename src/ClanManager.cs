/*
 * Keeps a registry of every known clan keyed by its guid, and runs clan creation, leaving and data
 * sync between clients and the server over uLink RPCs. Each client-side request method returns
 * early on the server and otherwise sends an RPC. The matching server RPC resolves the sender's
 * identity, validates the request, and replies either with a small RPC or with a pooled bit stream
 * that the client hands to a clan window panel. Roster, application and focused-clan requests
 * carry the client's last sync timestamp, and the server answers only when its own timestamp is
 * newer. SlowUpdate polls on the client while the clan window is open and picks which of these
 * syncs to request from the window's current context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <inheritdoc cref="SingletonSlowUpdater{T}" />
/// <summary>
///     Responsible for clan lifecycles
/// </summary>
public class ClanManager : SingletonSlowUpdater<ClanManager>, IPlayerSpawnedCallback, IPlayerDisconnectedCallback
{
    /// <summary>
    /// Raised by NotifyOnClanMemberAdded and NotifyOnClanMemberRemoved; exceptions from listeners
    /// are caught and logged so the window refresh that follows still runs.
    /// </summary>
    public Action<Clan, PlayerIdentity> OnClanmemberAdded;
    public Action<Clan, PlayerIdentity> OnClanmemberRemoved;
    /// <summary>
    /// Raised by DisbandClan and RegisterClan only after the map has changed, so listeners already
    /// see the updated registry.
    /// </summary>
    public Action<Clan> OnClanDisbanded;
    public Action<Clan> OnClanCreated;

    /// <summary>
    ///     Our current clan (null if we're clanless)
    /// </summary>
    public Clan LocalClan;

    /// <summary>
    ///     All currently existing clans, keyed by guid
    /// </summary>
    private Dictionary<string, Clan> _clanMap = new Dictionary<string, Clan>();

    #region Init

    /// <summary>
    ///     Wait until we are ClientPlaying, then register our local client
    /// </summary>
    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        // Every other state change is ignored, so ClientSideInit runs each time the game enters
        // ClientPlaying.
        if (newState != EGameState.ClientPlaying)
        {
            return;
        }

        ClientSideInit();
    }

    /// <summary>
    ///     By the time this method is called we have a reference to the local player.
    /// </summary>
    private void ClientSideInit()
    {
        // The only work done here is checking that a focused player exists and logging an error if
        // it does not.
        GameObject localPlayer = GameManager.Instance.FocusedPlayer;

        if (localPlayer == null)
        {
            Debug.LogError("Don't have a ref to player yet!");
            return;
        }
    }
    
    #endregion

    #region SecondaryInit

    /// <summary>
    /// Subscribe to playerspawns, gameStateChanges, etcetera.
    /// Also subscribe to teardown on disconnect.
    /// </summary>
    private void OnEnable()
    {
        // HeadlessBuild chooses between player spawn and disconnect callbacks and game state
        // events; OnDisable repeats the same branch so that exactly the subscriptions made here
        // are removed.
        if (GameManager.Instance.HeadlessBuild)
        {
            GameManager.Instance.OnPlayerSpawned.Add(this);
            GameManager.Instance.OnPlayerDisconnected.Add(this);
        }
        else
        {
            GameManager.Instance.OnGameStateChange += OnGameStateChange;
        }
        
        // Subscribed in both branches, so any build clears its registry when the connection to the
        // server drops.
        GameManager.Instance.OnDisconnectedFromServer += Teardown;
    }

    /// <summary>
    /// Unsubscribe from playerspawns, gameStateChanges, etcetera.
    /// Also unsubscribe from teardown on disconnect.
    /// </summary>
    private void OnDisable()
    {
        if (GameManager.Instance.HeadlessBuild)
        {
            GameManager.Instance.OnPlayerSpawned.Remove(this);
            GameManager.Instance.OnPlayerDisconnected.Remove(this);
        }
        else
        {
            GameManager.Instance.OnGameStateChange -= OnGameStateChange;
        }
        
        GameManager.Instance.OnDisconnectedFromServer -= Teardown;
    }

    #endregion

    private void Teardown()
    {
        // Only the registry is cleared; LocalClan keeps whatever value it had.
        _clanMap.Clear();
    }


    #region ServerSideLookup

    /// <summary>
    ///     Registers the clan with this manager
    /// </summary>
    /// <param name="clan"></param>
    /// <returns>Whether it was registered</returns>
    public bool RegisterClan(Clan clan)
    {
        if (clan == null)
        {
            Debug.LogError("Cannot register null clan");
            return false;
        }

        // The first clan registered under a guid wins; a second one with the same guid is
        // rejected, with no event raised.
        if (_clanMap.ContainsKey(clan.ClanGuid))
        {
            Debug.LogErrorFormat("Clan {0} has already been registered", clan.ClanName);
            return false;
        }

        _clanMap.Add(clan.ClanGuid, clan);

        //Server Notify OnClanCreated
        if (OnClanCreated != null)
        {
            // A throwing listener is logged and does not undo the registration, so true is still
            // returned.
            try
            {
                OnClanCreated(clan);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        return true;
    }

    /// <summary>
    ///     Disbands and removes a clan from the clan manager
    /// </summary>
    /// <param name="clan"></param>
    public void DisbandClan(Clan clan)
    {
        if (clan == null)
        {
            Debug.LogError("Cannot disband null clan");
            return;
        }

        // Remove returns false for an unknown guid, so OnClanDisbanded fires only when a clan was
        // actually removed.
        if (!_clanMap.Remove(clan.ClanGuid))
        {
            Debug.LogErrorFormat("Clan {0} couldn't disband as it wasn't registered", clan.ClanName);
            return;
        }

        //Server Notify OnClanDisbanded
        if (OnClanDisbanded != null)
        {
            try
            {
                OnClanDisbanded(clan);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
    #endregion

    #region ServerSideCreation

    /// <summary>
    ///     First attempt to create clan, requesting server do so
    /// </summary>
    /// <param name="clanName"></param>
    /// <param name="consumableId"></param>
    /// <param name="clanTag"></param>
    /// <param name="color"></param>
    /// <param name="description"></param>
    public void TryCreateClan(string clanName, int consumableId, string clanTag, Color color, string description)
    {
        // Client-only entry point; on the server the call does nothing.
        if (Network.isServer)
        {
            return;
        }

        // Arguments go in the same order as RPCCreateClan's parameters; the receiver also gets the
        // NetworkMessageInfo that identifies the sender.
        this.RPC("RPCCreateClan", uLink.RPCMode.Server, clanName, consumableId, clanTag, color, description);
    }

    [uLink.RPC]
    public void RPCCreateClan(string clanName, int consumableId, string clanTag, Color color, string description,
        NetworkMessageInfo info)
    {
        if (!Network.isServer)
        {
            return;
        }

        // The creator is always the sender of the RPC, never an id taken from the arguments.
        PlayerIdentity identity = GameManager.Instance.GetIdentity(info.sender);
        if (identity == null)
        {
            Debug.LogErrorFormat("couldn't find identity for {0} during RPCCreateClan(), aborting", info.sender.ipAddress);
            return;
        }
        if (identity.Clan != null)
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/Already in Clan");
            Debug.LogErrorFormat("Clan creator {0}:{1} is already in clan {2}, aborting clan creation", identity.Name,
                identity.SteamId, identity.Clan.ClanName);
            return;
        }

        // The name is trimmed and cleaned before it is validated, so a name made only of spaces
        // ends up empty and is rejected below; the tag and description are cleaned but not
        // trimmed.
        if (clanName != null)
        {
            clanName = ChatManagerServer.CleanupGeneral(clanName.Trim());
        }

        if (clanTag != null)
        {
            clanTag = ChatManagerServer.CleanupGeneral(clanTag);
        }

        if (description != null)
        {
            description = ChatManagerServer.CleanupGeneral(description);
        }

        if (string.IsNullOrEmpty(clanName))
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/Clan Name is Blank");
            Debug.LogErrorFormat("clan name was {0} during RPCCreateClan, aborting", clanName == null ? "NULL" : "empty");
            return;
        }

        // The name comparison ignores case, so "Wolves" is refused when "wolves" already exists.
        if (!ClanNameAvailable(clanName))
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/Clan Name in Use");
            Debug.LogErrorFormat("{0} already exists as a clan or is an illegal name", clanName);
            return;
        }

        // After cleanup the tag needs at least two characters; for example, "A" is refused and
        // "AB" passes on to the availability check.
        if (string.IsNullOrEmpty(clanTag) || clanTag.Length < 2)
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/Clan Tag too Short");
            Debug.LogErrorFormat("{0} too short", clanName);
            return;
        }
        
        if (!ClanTagAvailable(clanTag))
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/Clan Tag In Use");
            Debug.LogErrorFormat("{0} already exists as a clan or is an illegal name", clanName);
            return;
        }

        // The item is looked up by the id the client sent, and the write authority check that
        // follows ties it to the sender.
        ItemObject createItem = GlobalItemManager.Instance.GetItem(consumableId, false);
        if (createItem == null)
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/Clan creator item not found");
            Debug.LogErrorFormat("Couldn't find consumable item for id {0}", consumableId);
            return;
        }

        if (!createItem.HasWriteAuthority(info.sender))
        {
            Debug.LogErrorFormat("Player {0} was missing authority for ClanCreator item, consumableID:{1}", info.sender,
                consumableId);
            return;
        }

        ItemComponentClanCreator createClanComponent =
            createItem.GetComponent<ItemComponentClanCreator>();
        // An item without the clan creator component ends the request with no alert and no log.
        if (createClanComponent == null)
        {
            return;
        }
        // A non-null hook result cancels creation before anything is consumed or changed.
        if (Oxide.Core.Interface.CallHook("IOnClanCreate", clanName, clanTag, color, description, identity.ConnectedSession) != null)
        {
            return;
        }
        // From here the steps run in order: take one item from the stack, drop the creator's
        // pending applications to other clans, tell the client to close its window, then spawn and
        // register the clan.
        createItem.ReduceStackSize(1);
        RemoveAllApplicationsForPlayer(identity.SteamId.m_SteamID);
        this.RPC("RPCOnClanCreated", info.sender);
        // The owner is passed as the raw 64-bit SteamID value.
        CreateClan(clanName, identity.SteamId.m_SteamID, clanTag, color, description);
        Oxide.Core.Interface.CallHook("OnClanCreated", this);
    }

    /// <summary>
    ///     True when clanTag is absent from _clanMap
    /// </summary>
    /// <param name="clanTag"></param>
    /// <returns></returns>
    public bool ClanTagAvailable(string clanTag)
    {
        // Both sides are lower-cased, so the check ignores case. ToList copies the values before
        // searching, and a null tag throws here, so callers check for null first.
        clanTag = clanTag.ToLower();
        return !_clanMap.Values.ToList().Exists(x => x.ClanTag.ToLower() == clanTag);
    }

    [uLink.RPC]
    public void RPCOnClanCreated()
    {
        // Closes the registration window if it is open, then opens the clans device through the
        // focused player's interaction component.
        var window = WindowManager.GetWindow<ClanRegistrationWindow>(false);
        if (window != null && window.IsOpen)
        {
            window.Close();
        }

        var clansDevice = GameManager.Instance.FocusedPlayerReferenceCache.InteractClient.ClansDevice;

        var interactClient = GameManager.Instance.FocusedPlayerReferenceCache.InteractClient;
        interactClient.TouchAndUse(clansDevice);
    }

    /// <summary>
    ///     True when clanName is absent from _clanMap
    /// </summary>
    /// <param name="clanName"></param>
    /// <returns></returns>
    public bool ClanNameAvailable(string clanName)
    {
        // The same case-insensitive comparison as ClanTagAvailable, applied to clan names.
        clanName = clanName.ToLower();
        return !_clanMap.Values.ToList().Exists(x => x.ClanName.ToLower() == clanName);
    }

    /// <summary>
    ///     MUST RUN ON SERVER
    /// </summary>
    /// <param name="clanName"></param>
    /// <param name="ownerId"></param>
    /// <param name="clanTag"></param>
    /// <param name="color"></param>
    /// <param name="description"></param>
    private void CreateClan(string clanName, ulong ownerId, string clanTag, Color color, string description)
    {
        if (!Network.isServer)
        {
            Debug.Log("Run this on the server");
            return;
        }

        // The clan object is network-instantiated at the origin. Its Clan component takes the
        // creation data, and RegisterClan then adds it to the map and raises OnClanCreated.
        GameObject newClanObject = HNetworkManager.Instance.NetInstantiate(RuntimeAssetManager.Instance.RefList.ClanPrefab,
            Vector3.zero, Quaternion.identity, 0);

        Clan clan = newClanObject.GetComponent<Clan>();

        //SteamId64, not steamId
        clan.SetDataOnCreate(clanName, clanTag, color, description, ownerId);

        RegisterClan(clan);
        
    }
    #endregion

    /// <summary>
    ///     Remove all applications for player when they create a clan
    /// </summary>
    /// <param name="steamId"></param>
    public void RemoveAllApplicationsForPlayer(ulong steamId)
    {
        // Every registered clan is asked to clear any application from this SteamID.
        using (var enumerator = _clanMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.TryClearApplication(steamId);
            }
        }
    }

    /// <summary>
    ///     The client requests to leave a clan.
    /// </summary>
    public void TryLeaveClan()
    {
        // Client-only; the server decides who may leave from its own identity record, not from
        // LocalClan.
        if (Network.isServer)
        {
            return;
        }

        //If we're not in a clan, we can't possibly leave
        if (LocalClan == null)
        {
            Debug.LogErrorFormat("You weren't in a clan");
            return;
        }

        this.RPC("RPCLeaveClan", uLink.RPCMode.Server);
    }

    public Clan GetClan(string clanGuid)
    {
        Clan output;
        // An unknown guid gives null; a null guid makes TryGetValue throw.
        if (!_clanMap.TryGetValue(clanGuid, out output))
        {
            return null;
        }

        return output;
    }

    /// <summary>
    ///     Returns Enumerator for information extraction only
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, Clan>.Enumerator GetClansEnumerator()
    {
        // The enumerator walks the live dictionary, so registering or disbanding a clan during
        // enumeration makes its next MoveNext throw.
        return _clanMap.GetEnumerator();
    }


    /// <summary>
    ///     Client called when they want to leave their clan.
    /// </summary>
    /// <param name="info"></param>
    [uLink.RPC]
    public void RPCLeaveClan(NetworkMessageInfo info)
    {
        if (!Network.isServer)
        {
            return;
        }

        PlayerIdentity identity = GameManager.Instance.GetIdentity(info.sender);
        if (identity == null)
        {
            Debug.LogErrorFormat("couldn't find identity for {0}", info.sender.ipAddress);
            AlertManager.Instance.GenericTextNotificationServer("server couldn't find your identity", info.sender);
            return;
        }

        if (identity.Clan == null)
        {
            AlertManager.Instance.ComplexTextNotificationServer(info.sender, "Alerts/NoClan");
            Debug.LogErrorFormat("{0}:{1} was not in clan", identity.Name, identity.SteamId.m_SteamID);
            return;
        }

        Clan clan = identity.Clan;
        EClanRank clanRank = clan.GetClanRank(identity);
        // An Admin cannot leave and must disband or transfer ownership; every other rank may
        // leave.
        if (clanRank == EClanRank.Admin)
        {
            Debug.LogErrorFormat("{0}:{1} was clan owner, owner cannot leave clan, must disband or transfer ownership",
                identity.Name, identity.SteamId.m_SteamID);
            AlertManager.Instance.GenericTextNotificationServer("You were clan owner, disband or transfer ownership instead",
                info.sender);
            return;
        }

        // A non-null hook result cancels leaving before the member is removed.
        if (Oxide.Core.Interface.CallHook("OnClanMemberLeave", identity.Clan, identity.ConnectedSession) != null)
        {
            return;
        }
        
        clan.RemoveMember(identity);
        AlertManager.Instance.GenericTextNotificationServer("Left clan successfully", info.sender);
        Oxide.Core.Interface.CallHook("OnClanMemberLeft", identity.Clan, identity.ConnectedSession);
    }

    [uLink.RPC]
    public void RPCClanCreationError(string errorMsg)
    {
        // Client-only; the error is shown only when the registration window is open, and
        // OnServerError turns the create button back on.
        if (Network.isServer)
        {
            return;
        }

        var window = WindowManager.GetWindow<ClanRegistrationWindow>(false);
        if (window == null || !window.IsOpen)
        {
            return;
        }

        window.OnServerError(errorMsg);
    }

    #region DebugMethods

    [ContextMenu("Dump all")]
    public void DumpAllClans()
    {
        // Debug dump reachable from the inspector context menu; it logs the clan count and then
        // each clan's full state.
        Debug.LogFormat("Dumping {0} clans, local clan is {1}", _clanMap.Count,
            LocalClan == null ? "NULL" : LocalClan.ClanName);

        foreach (var keyValuePair in _clanMap)
        {
            keyValuePair.Value.DumpFullState();
        }
    }
    #endregion


    /// <summary>
    ///     Should only ever happen server side
    /// </summary>
    /// <param name="clan"></param>
    /// <param name="newName"></param>
    public void UpdateName(Clan clan, string newName)
    {
        // The clan's own current name is in the map too, so a rename that only changes letter case
        // is refused.
        if (!ClanNameAvailable(newName))
        {
            Debug.LogErrorFormat("{0} already exists as clan!", newName);
            return;
        }

        // This method makes no network check and sets the name directly.
        clan.ClanName = newName;
    }
    
    /// <summary>
    /// On the server, when a player spawns, their client is told its clan; members then get the
    /// roster marked for re-sync, while clanless players get their applications synced.
    /// </summary>
    public void OnPlayerSpawned(PlayerSession session)
    {
        if (!Network.isServer)
        {
            return;
        }

        if (session == null)
        {
            Debug.LogError("ClanManager.SyncOnConnect called for null session!");
            return;
        }

        if (session.Identity == null)
        {
            Debug.LogError("No identity assigned to session, couldn't sync");
            return;
        }

        SyncLocalClan(session.Identity);
        if (session.Identity.Clan != null)
        {
            session.Identity.Clan.InvalidateRoster();
        }
        else
        {
            SyncLocalApplications(session.Identity);
        }
    }

    /// <summary>
    /// Every registered clan is asked to sync this player's application state.
    /// </summary>
    private void SyncLocalApplications(PlayerIdentity identity)
    {
        using (var enumerator
            = _clanMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.SyncApplicationOnConnect(identity);
            }
        }
    }

    /// <summary>
    /// Server-only; when a clan member disconnects, their clan's roster is marked for re-sync.
    /// </summary>
    public void OnPlayerDisconnect(PlayerSession session)
    {
        if (!Network.isServer)
        {
            return;
        }

        if (session == null)
        {
            Debug.LogError("ClanManager.OnPlayerDisconnect called for null session!");
            return;
        }

        if (session.Identity == null)
        {
            return;
        }

        if (session.Identity.Clan != null)
        {
            session.Identity.Clan.InvalidateRoster();
        }
    }

    /// <summary>
    ///     Call when playerIdentity spawns and when local client joins a clan
    /// </summary>
    /// <param name="identity"></param>
    public void SyncLocalClan(PlayerIdentity identity)
    {
        if (!Network.isServer)
        {
            return;
        }

        if (identity == null)
        {
            Debug.LogError("SetLocalClan called for null identity!");
            return;
        }

        if (identity.ConnectedSession == null)
        {
            return;
        }

        // An unassigned view id tells the client it has no clan.
        HNetworkViewID id = identity.Clan != null ? identity.Clan.networkView.viewID : HNetworkViewID.unassigned;

        // Sent only to this identity's own connection; an identity without a session is skipped
        // above.
        this.RPC("RPCSetLocalClan", identity.ConnectedSession.Player, id);
    }

    /// <summary>
    ///     Called by SyncLocalClan
    /// </summary>
    /// <param name="clanId"></param>
    [uLink.RPC]
    public void RPCSetLocalClan(HNetworkViewID clanId)
    {
        if (Network.isServer)
        {
            return;
        }

        //Lost all access to clan
        if (clanId == HNetworkViewID.unassigned)
        {
            // An unassigned id clears LocalClan.
            LocalClan = null;
            return;
        }

        // The clan is found by its network view id on the client, so the clan object must already
        // exist locally.
        HNetworkView view = HNetworkManager.Instance.FindView(clanId);
        if (view == null)
        {
            Debug.LogErrorFormat("Couldn't resolve networkViewID {0}", clanId);
            return;
        }

        Clan resolvedClan = view.GetComponent<Clan>();
        if (resolvedClan == null)
        {
            Debug.LogErrorFormat(view, "Couldn't resolve {0} to clan!", view.name);
            return;
        }

        LocalClan = resolvedClan;

        // Once the client has a clan, each clan's local application record is cleared.
        using (var enumerator = _clanMap.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.RPCRemoveLocalApplication();
            }
        }
    }

    /// <summary>
    /// Returns 0 on every path. On the client, while playing, each tick sends at most one sync
    /// request, chosen by the open window's context.
    /// </summary>
    public override float SlowUpdate(float tickSizes)
    {
        if (Network.isServer || GameManager.Instance.GameState != EGameState.ClientPlaying)
        {
            return 0;
        }
        
        SuperClanWindow window = WindowManager.GetWindow<SuperClanWindow>(false);

        //We check for the focus on clan panel, rather than focused player id from WindowManager here.
        //The reason is that the WindowManager here is singleton in this namespace, 
        //and is only for client side-controlling the input and hotkey closing.
        if (window != null && window.IsOpen)
        {
            //Dispatch update requests based on focus panel
            var context = window.GetCurrentContext();
            switch (context)
            {
                // The clans list context sends no request from here.
                case EClanWindowContext.ClansList:
                    break;
                case EClanWindowContext.Roster:
                    RequestRosterUpdate();
                    break;
                case EClanWindowContext.FocusedClan:
                    // Asks for details of whichever clan the focused panel shows; a null clan is
                    // only logged by RequestFocusedClanUpdate.
                    RequestFocusedClanUpdate(window.FocusedClanPanel.GetFocusedClan());
                    break;
                case EClanWindowContext.Applications:
                    RequestApplicationsUpdate();
                    break;
            }
        }

        return 0;
    }

    #region FocusedClanRPCs
    public void RequestFocusedClanUpdate(Clan clan)
    {
        if (Network.isServer)
        {
            return;
        }

        if (clan == null)
        {
            Debug.LogError("clan was null during RequestFocusedClanUpdate");
            return;
        }
        
        // The client's last focus timestamp goes with the request so the server can skip a reply
        // when nothing has changed.
        double timestamp = clan.FocusSyncTimestamp;
        HNetworkViewID clanId = clan.HNetworkView().viewID;
        
        this.RPC("RPCFocusClanSync", uLink.RPCMode.Server, clanId, timestamp);
    }
    
    /// <summary>
    ///     Fire the client -> (server)serverside clan 'OnClanMemberAdded' events.
    ///     Takes up RPC call
    /// </summary>
    /// <param name="identity"></param>
    public void NotifyOnClanMemberAdded(Clan clan, PlayerIdentity identity)
    {
        // The hook call is inside the same guard and try as the listeners, so it runs only when at
        // least one listener is attached.
        if (OnClanmemberAdded != null)
        {
            try
            {
                OnClanmemberAdded(clan, identity);
                Oxide.Core.Interface.CallHook("OnClanMemberAdded", clan, identity.ConnectedSession);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // The window refresh runs whether or not any listener is attached or one threw.
        RefreshClanWindowServer(identity);
    }

    public void NotifyOnClanMemberRemoved(Clan clan, PlayerIdentity identity)
    {
        if (OnClanmemberRemoved != null)
        {
            try
            {
                OnClanmemberRemoved(clan, identity);
                Oxide.Core.Interface.CallHook("OnClanMemberRemoved", clan, identity.ConnectedSession);
            }
            catch (Exception e)
            {
                Debug.LogException(e); 
            }
        }

        RefreshClanWindowServer(identity);
    }

    public void RefreshClanWindowServer(PlayerIdentity identity)
    {
        if (!Network.isServer)
        {
            return;
        }

        // Players without a connected session are skipped silently.
        if (identity == null || identity.ConnectedSession == null)
        {
            return;
        }

        this.RPC("RPCRefreshClanWindow", identity.ConnectedSession.Player);
    }

    [uLink.RPC]
    public void RPCRefreshClanWindow()
    {
        if (Network.isServer)
        {
            return;
        }

        var window = WindowManager.GetWindow<SuperClanWindow>(false);
        if (window == null || !window.IsOpen)
        {
            return;
        }
        
        // Reopening the clan window rebuilds it from current data.
        window.ForceReopen();
    }

    /// <summary>
    ///     Sends the focused clan's details to the client when its copy is out of date
    /// </summary>
    /// <param name="focusedClanID"></param>
    /// <param name="lastSyncTimestamp"></param>
    /// <param name="info"></param>
    [uLink.RPC]
    public void RPCFocusClanSync(HNetworkViewID focusedClanID, double lastSyncTimestamp, NetworkMessageInfo info)
    {
        if (!Network.isServer)
        {
            return;
        }
        
        PlayerIdentity identity = GameManager.Instance.GetIdentity(info.sender);
        if (identity == null)
        {
            Debug.LogErrorFormat("Couldn't find identity for {0}", info.sender.ipAddress);
            return;
        }

        HNetworkView netView = HNetworkManager.Instance.FindView(focusedClanID);
        if (netView == null)
        {
            Debug.LogErrorFormat("Couldn't find networkView for ID:{0}", focusedClanID.Id);
            return;
        }

        Clan clan = netView.GetComponent<Clan>();
        if (clan == null)
        {
            Debug.LogErrorFormat(netView, "Couldn't find Clan component on networkView {0}", focusedClanID.Id);
            return;
        }
        
        //client has fresh info
        if (lastSyncTimestamp >= clan.FocusSyncTimestamp)
        {
            return;
        }

        BitStreamPooled pooledStream = HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(21382333);
            
        // Written in the order view id, timestamp, description, tag, color;
        // RPCRetrieveFocusedClanSync reads the first three in the same order.
        pooledStream.Stream.WriteHNetworkViewID(focusedClanID);
        pooledStream.Stream.WriteDouble(clan.FocusSyncTimestamp);

        pooledStream.Stream.WriteString(clan.Description);
        pooledStream.Stream.WriteString(clan.ClanTag);
        pooledStream.Stream.WriteColor(clan.ClanColor);
        
        // The pooled stream goes only to the requesting client.
        RPCS("RPCRetrieveFocusedClanSync", info.sender, true, pooledStream);
        
    }

    /// <summary>
    ///     Applies the focused clan's details received from the server
    /// </summary>
    /// <param name="stream"></param>
    [uLink.RPC]
    public void RPCRetrieveFocusedClanSync(BitStream stream)
    {
        if (Network.isServer)
        {
            return;
        }
        
        // Reads must follow the writer's order: view id first, then timestamp and description.
        HNetworkViewID id = stream.ReadHNetworkViewID();
        HNetworkView view = HNetworkManager.Instance.FindView(id);
        if (view == null)
        {
            Debug.LogErrorFormat("Couldn't find view for ID {0}", id.Id);
            return;
        }

        Clan clan = view.GetComponent<Clan>();
        if (clan == null)
        {
            Debug.LogErrorFormat(view, "{0} wasn't a clan @ viewID {1}", view.name, id.Id);
            return;
        }

        double timestamp = stream.ReadDouble();
        string description = stream.ReadString();
        // The clan takes the new timestamp with the description, so the next request reports it
        // and gets no reply until the server's copy changes again.
        clan.ReceiveFocusUpdate(timestamp, description);

        SuperClanWindow window = WindowManager.GetWindow<SuperClanWindow>(false);

        if (window == null)
        {
            Debug.LogError("No clan window in RPCRetrieveFocusedClanSync");
            return;
        }

        if (!window.IsOpen)
        {
            Debug.Log("ClanWindow wasn't open, returning early");
            return; 
        }

        // The panel is redrawn only when the window is open.
        window.FocusedClanPanel.Invalidate();
    }
    #endregion

    #region RosterRPCs
    public void RequestRosterUpdate()
    {
        if (Network.isServer)
        {
            return;
        }

        if (LocalClan == null)
        {
            Debug.LogWarning("Requesting roster update for null clan");
            return;
        }
        
        // The local roster timestamp is sent so the server can skip an unchanged roster.
        double lastUpdated = LocalClan.RosterSyncTimestamp;
        this.RPC("RPCClanRosterSync", uLink.RPCMode.Server, lastUpdated);
    }

    [uLink.RPC]
    public void RPCClanRosterSync(double timestamp, NetworkMessageInfo info)
    {
        if (!Network.isServer)
        {
            return;
        }
        
        PlayerIdentity identity = GameManager.Instance.GetIdentity(info.sender);
        if (identity == null)
        {
            Debug.LogErrorFormat("RPCClanRosterSync received from {0} but no identity found", info.sender.ipAddress);
            return;
        }

        // The server uses the sender's own clan; the request carries no clan id.
        Clan clan = identity.Clan;
        if (clan == null)
        {
            Debug.LogErrorFormat("RPCClanRosterSync called by {0}:{1} who had no clan", identity.Name,
                identity.SteamId.m_SteamID);
            return;
        }
        
        //client has fresh info
        if (timestamp >= clan.RosterSyncTimestamp)
        {
            return;
        }

        // The roster is written into a pooled stream lease and sent only to the requester.
        BitStreamPooled pooledStream = HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(89078527);

        // Serialization also receives the requesting identity.
        clan.SerializeRoster(pooledStream.Stream, identity);
        
        //Server RPC because BITSTREAMPOOL IS ON SERVER
        RPCS("RPCReceiveRosterStream", info.sender, true, pooledStream);
    }

    [uLink.RPC]
    public void RPCReceiveRosterStream(BitStream stream)
    {
        if (Network.isServer)
        {
            return;
        }
        
        SuperClanWindow window = WindowManager.GetWindow<SuperClanWindow>(false);

        if (window == null)
        {
            Debug.LogError("Couldn't find clan window during RPCReceiveRosterStream!");
            return;
        }

        if (window.ClanRosterPanel == null)
        {
            Debug.LogError("ClanWindow's ClanRosterPanel wasn't assigned!");
            return;
        }
        
        // The client passes the stream unread to the roster panel, which owns its layout.
        window.ClanRosterPanel.ReceiveUpdateStream(stream);
    }

    #endregion

    #region ApplicationRPCs

    public void RequestApplicationsUpdate()
    {
        if (Network.isServer)
        {
            return;
        }

        if (LocalClan == null)
        {
            Debug.LogWarning("Requesting applications update for null clan");
            return; 
        }

        // The local applications timestamp is sent so the server can skip unchanged data.
        double lastUpdated = LocalClan.ApplicationSyncTimestamp;
        
        this.RPC("RPCClanApplicationSync", uLink.RPCMode.Server, lastUpdated);
    }

    [uLink.RPC]
    public void RPCClanApplicationSync(double timestamp, NetworkMessageInfo info)
    {
        if (!Network.isServer)
        {
            return;
        }

        PlayerIdentity identity = GameManager.Instance.GetIdentity(info.sender);
        if (identity == null)
        {
            Debug.LogErrorFormat("RPCClanApplicationSync received from {0} but no identity found", info.sender.ipAddress);
            return;
        }

        Clan clan = identity.Clan;
        if (clan == null)
        {
            Debug.LogErrorFormat("RPCClanApplicationSync called by {0}:{1} who had no clan", identity.Name,
                identity.SteamId.m_SteamID);
            return;
        }

        EClanRank senderRank = clan.GetClanRank(identity);

        // Ranks below Officer are refused, which depends on the order of the EClanRank values.
        if (senderRank < EClanRank.Officer)
        {
            Debug.LogErrorFormat("RPCClanApplicationSync called with insufficient permissions by {0}:{1}\nClan:{2} Rank:{3}",
                identity.Name,
                identity.SteamId.m_SteamID, clan.ClanName, senderRank);
            return;
        }

        //client has fresh info
        if (timestamp >= clan.ApplicationSyncTimestamp)
        {
            return;
        }

        BitStreamPooled pooledStream =
            HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(8908793);

        // The receiver reads one double as the timestamp and passes the rest to the applications
        // panel, so the serialized layout must begin with that timestamp.
        clan.SerializeApplications(pooledStream.Stream);
        
        RPCS("RPCReceiveApplicationsStream", info.sender, true, pooledStream);
    }

    [uLink.RPC]
    public void RPCReceiveApplicationsStream(BitStream stream)
    {
        if (Network.isServer)
        {
            return;
        }

        if (LocalClan == null)
        {
            Debug.LogWarning("RPCReceiveApplicationsStream received but clan was null");
            return;
        }

        SuperClanWindow window = WindowManager.GetWindow<SuperClanWindow>(false);
        if (window == null)
        {
            Debug.LogWarning("Received RPCReceiveApplicationsStream but clanWindow couldn't be found");
            return;
        }

        // The timestamp is stored before the panel reads the rest of the stream, keeping the read
        // order the writer used.
        LocalClan.SetApplicationsTimestamp(stream.ReadDouble());
        window.ClanApplicationsPanel.DeserializeApplications(stream);
    }
    #endregion
}
