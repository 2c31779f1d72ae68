/*
 * Keeps the list of game servers the browser shows, filled from Steam's internet server query and
 * ordered for display. RefreshAllServersAsync marks every known entry stale, starts the Steam
 * request and refetches the official and featured address lists. Each responding server is
 * filtered, merged by Steam ID, re-sorted and pushed to the ServerBrowserWindow, and the
 * completion callback drops entries that didn't answer. Rule queries run for one server at a time,
 * fill in wipe times, reported players and queue size, and hand control back to the window's crawl
 * when done. A blacklist loaded from Start is checked against each response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

public class ServerManager : Singleton<ServerManager> {
    private ServerBrowserWindow _serverBrowserWindow;
    private HServerListRequest _currentListRequest;
    private MatchMakingKeyValuePair_t[] _matchMakingKeyValuePairTs;
    /// <summary>
    /// Handle of the rule query in flight, Invalid when none is running.
    /// </summary>
    private HServerQuery _currentServerRequest = HServerQuery.Invalid;
    private ServerSortState _currentSortState = ServerSortState.Ascending;
    private ServerSortType _currentSortType = ServerSortType.Ping;

    private List<string> _officialServerList;
    private List<string> _featuredServerList;
    private List<string> _serverBlacklist;

    private ISteamMatchmakingServerListResponse _refreshResponseObject;

    private ISteamMatchmakingRulesResponse _rulesResponse;
    private List<IServerListEntry> _serverInfo;

    /// <summary>
    /// Entry the rule callbacks write into. While it is non-null, a rule query counts as running
    /// and RefreshServerRules refuses to start another.
    /// </summary>
    private IServerListEntry _currentRuleRefreshingServer;

    private Coroutine _sortCoroutine;
    /// <summary>
    /// Set when a sort is requested while _sortCoroutine is still held; Update replays the sort
    /// once the slot frees.
    /// </summary>
    private bool _sortQueued;

    private void Start() {
        // One filter pair is passed to every list request; it limits Steam's results to servers
        // whose gamedir is hurtworld.
        _matchMakingKeyValuePairTs = new MatchMakingKeyValuePair_t[1] { new MatchMakingKeyValuePair_t() { m_szKey = "gamedir", m_szValue = "hurtworld" } };
        _serverBrowserWindow = WindowManager.GetWindow<ServerBrowserWindow>(false);
        _serverInfo = new List<IServerListEntry>();
        _officialServerList = new List<string>();
        _featuredServerList = new List<string>();
        _serverBlacklist = new List<string>();

        // One response object serves every rule query, and its callbacks write through
        // _currentRuleRefreshingServer.
        _rulesResponse = new ISteamMatchmakingRulesResponse(OnRulesResponded, OnRulesFailedToRespond, OnRulesRefreshComplete);

        // Runs for the manager's lifetime, refetching the blacklist on its own timer.
        StartCoroutine(UpdateServerBlacklist());
    }

    public void RefreshAllServersAsync() {
        // A new response object is made for each refresh; the list request's callbacks come back
        // through it.
        _refreshResponseObject = new ISteamMatchmakingServerListResponse(OnServerResponded, OnServerFailedToRespond, OnRefreshAllServersComplete);

        // Clearing Updated lets the completion callback tell which servers answered during this
        // refresh.
        for (int i = 0; i < _serverInfo.Count; i++) {
            _serverInfo[i].Updated = false;
        }

        // The handle is kept so that completion or CancelServerRefresh can release the request.
        _currentListRequest = SteamMatchmakingServers.RequestInternetServerList(new AppId_t(393420u), _matchMakingKeyValuePairTs, (uint)_matchMakingKeyValuePairTs.Length, _refreshResponseObject);

        StartCoroutine(UpdateOfficialServerList());
        StartCoroutine(UpdateFeaturedServerList());
    }

    private void OnServerResponded(HServerListRequest hRequest, int iServer) {
        // Store Server Response Info
        gameserveritem_t details = SteamMatchmakingServers.GetServerDetails(hRequest, iServer);

        // Blacklist entries match as substrings of the connection address string.
        if (IsBlacklisted(details.m_NetAdr.GetConnectionAddressString())) {
            // Ignore blacklisted servers.
            return;
        }

        // Entries claiming over 160 slots, or more players than slots, are dropped.
        if (details.m_nMaxPlayers > 160) {
            return;
        }

        if (details.m_nPlayers > details.m_nMaxPlayers) {
            return;
        }

        if (!details.m_bPassword) {
            return;
        }

        // Steam ID is the identity: a known server is updated in place and a new one is appended.
        // Both get Updated set, so the completion pass keeps them.
        IServerListEntry server = _serverInfo.Find(info => { return info.GetSteamID() == details.m_steamID; });

        if (server != null) {
            server.UpdateInfo(details);
            server.Updated = true;
        }
        else {
            _serverInfo.Add(new GameServerInfo(details) { Updated = true });
        }

        // Every response re-sorts and redraws; responses that arrive while a sort holds the slot
        // collapse into a single queued sort.
        SortServerList(_currentSortType, _currentSortState);

        WindowManager.GetWindow<ServerBrowserWindow>(false).RefreshUI();
    }

    private void OnServerFailedToRespond(HServerListRequest hRequest, int iServer) {
    }

    private void OnRefreshAllServersComplete(HServerListRequest hRequest, EMatchMakingServerResponse response) {
        if (_currentListRequest != HServerListRequest.Invalid) {
            SteamMatchmakingServers.ReleaseRequest(_currentListRequest);
            _currentListRequest = HServerListRequest.Invalid;
        }

        // Walks backwards so RemoveAt doesn't shift entries still to be checked; any entry not
        // marked Updated since the refresh began is removed.
        for (int i = _serverInfo.Count - 1; i >= 0; --i) {
            if (!_serverInfo[i].Updated) {
                _serverInfo.RemoveAt(i);
            }
        }

        SortServerList(_currentSortType, _currentSortState);
        _serverBrowserWindow.OnServerRefreshCompleted();
    }

    private IEnumerator UpdateFeaturedServerList() {
        MasterServerInterface.ReqGetFeaturedServers request = new MasterServerInterface.ReqGetFeaturedServers();

        yield return StartCoroutine(MasterServerInterface.GetFeaturedServers(request));

        if (!request.Success) {
            Debug.LogError("Failed to fetch official server list!");
            yield break;
        }

        // Cleared only after a successful fetch, so a failed fetch keeps the previous list.
        _featuredServerList.Clear();

        // Each line keeps only its first space-separated token, so a line "abc def" stores "abc";
        // blank lines are skipped.
        string[] lines = request.FeaturedServers.Split(new string[1] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string s in lines) {
            string[] splitLine = s.Split(new string[1] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (splitLine.Length > 0) {
                _featuredServerList.Add(splitLine[0]);
            }
        }
    }

    private IEnumerator UpdateOfficialServerList() {
        MasterServerInterface.ReqGetOfficialServers request = new MasterServerInterface.ReqGetOfficialServers();

        yield return StartCoroutine(MasterServerInterface.GetOfficialServerList(request));

        if (!request.Success) {
            Debug.LogError("Failed to fetch official server list!");
            yield break;
        }

        _officialServerList.Clear();

        string[] lines = request.ServerList.Split(new string[1] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

        foreach (string s in lines) {
            string[] splitLine = s.Split(new string[1] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (splitLine.Length > 0) {
                _officialServerList.Add(splitLine[0]);
            }
        }
    }

    private IEnumerator UpdateServerBlacklist() {
        // One WaitForSeconds is reused between rounds, so the blacklist is refetched every 300
        // seconds.
        WaitForSeconds waiter = new WaitForSeconds(300f);

        while (true) {
            MasterServerInterface.ReqGetBlacklistedServers request = new MasterServerInterface.ReqGetBlacklistedServers();

            yield return StartCoroutine(MasterServerInterface.GetServerBlacklist(request));

            // A failed fetch logs and leaves the loop, so the last list loaded stays in use with
            // no further refetch.
            if (!request.Success) {
                Debug.LogError("Failed to fetch server blacklist!");
                yield break;
            }

            _serverBlacklist.Clear();

            string[] lines = request.Blacklist.Split(new string[1] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in lines) {
                string[] splitLine = s.Split(new string[1] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (splitLine.Length > 0) {
                    _serverBlacklist.Add(splitLine[0]);
                }
            }

            yield return waiter;
        }
    }



    /// <summary>
    /// Cancels and releases the list query and clears its handle, then drops any rule query as
    /// well.
    /// </summary>
    public void CancelServerRefresh() {
        if (_currentListRequest != HServerListRequest.Invalid) {
            SteamMatchmakingServers.CancelQuery(_currentListRequest);
            SteamMatchmakingServers.ReleaseRequest(_currentListRequest);
            _currentListRequest = HServerListRequest.Invalid;
        }

        CancelRulesRequest();
    }

    public void CancelRulesRequest() {
        if (_currentServerRequest != HServerQuery.Invalid) {
            SteamMatchmakingServers.CancelServerQuery(_currentServerRequest);
            _currentServerRequest = HServerQuery.Invalid;
        }

        // Cleared even when no query handle existed, which lets RefreshServerRules start again.
        _currentRuleRefreshingServer = null;
    }

    /// <summary>
    /// Returns the live list, not a copy. Each sort replaces _serverInfo with a new list, so a
    /// reference held across a sort no longer reflects the current order or contents.
    /// </summary>
    public List<IServerListEntry> GetServerList() {
        return _serverInfo;
    }


    public void Update() {
        // Replays a sort queued while another held the slot, using the latest type and state and
        // without a UI refresh.
        if (_sortQueued) {
            SortServerList(_currentSortType, _currentSortState, false);
        }
    }

    /// <summary>
    /// Type and state are recorded first, so a queued sort later uses the newest choice.
    /// </summary>
    public void SortServerList(ServerSortType type, ServerSortState state, bool refresh = false) {
        _currentSortState = state;
        _currentSortType = type;

        if (_sortCoroutine != null) {
            _sortQueued = true;
            return;
        }

        // StartCoroutine runs the sort synchronously up to its first yield, so _serverInfo is
        // already reordered when this returns; the coroutine only holds the slot until a later
        // frame.
        _sortCoroutine = StartCoroutine(SortServerListAsync(type, state, refresh));
    }

    public IEnumerator SortServerListAsync(ServerSortType type, ServerSortState state, bool refresh) {
        _sortQueued = false;

        // Ordering keys, in order: featured entries first (false sorts before true), then entries
        // found in the official or featured address lists, then the chosen column, then Steam ID
        // as a tie-break.
        var sort = _serverInfo.OrderBy(x => !x.Featured);

        sort = sort.ThenByDescending(entry => IsOfficial(entry.GetConnectionAddressString()) || IsFeatured(entry.GetConnectionAddressString()) ? 1 : 0);


        // A state of Off, or a type with no case here, adds no column key.
        switch (type) {
            case ServerSortType.Name:
                switch (state) {
                    case ServerSortState.Ascending:
                        sort = sort.ThenBy(x => x.GetServerName());
                        break;
                    case ServerSortState.Descending:
                        sort = sort.ThenByDescending(x => x.GetServerName());
                        break;
                    default:
                        break;
                }
                break;
            case ServerSortType.Players:
                switch (state) {
                    case ServerSortState.Ascending:
                        sort = sort.ThenBy(x => x.GetPlayers());
                        break;
                    case ServerSortState.Descending:
                        sort = sort.ThenByDescending(x => x.GetPlayers());
                        break;
                    default:
                        break;
                }
                break;
            case ServerSortType.Map:
                switch (state) {
                    case ServerSortState.Ascending:
                        sort = sort.ThenBy(x => x.GetMap());
                        break;
                    case ServerSortState.Descending:
                        sort = sort.ThenByDescending(x => x.GetMap());
                        break;
                    default:
                        break;
                }
                break;
            case ServerSortType.Ping:
                switch (state) {
                    case ServerSortState.Ascending:
                        sort = sort.ThenBy(x => x.GetPing());
                        break;
                    case ServerSortState.Descending:
                        sort = sort.ThenByDescending(x => x.GetPing());
                        break;
                    default:
                        break;
                }
                break;
        }

        sort = sort.ThenBy(x => x.GetSteamID());
        sort = sort.ThenByDescending(x => x.Featured);

        _serverInfo = sort.ToList();

        if (refresh) {
            WindowManager.GetWindow<ServerBrowserWindow>(false).RefreshUI();
        }

        // Waits a frame before freeing the slot, which limits sorting to at most one per frame.
        yield return null;
        _sortCoroutine = null;
    }

    public bool IsOfficial(string ip) {
        for (int i = 0; i < _officialServerList.Count; i++) {
            // Substring match: a listed "host" matches an address string "host:port". An empty
            // list matches nothing.
            if (ip.Contains(_officialServerList[i])) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts a rules query for one server unless one is already running. Results arrive through
    /// OnRulesResponded, and the query ends in OnRulesRefreshComplete or OnRulesFailedToRespond.
    /// </summary>
    public void RefreshServerRules(IServerListEntry info) {
        if (_currentRuleRefreshingServer != null) {
            return;
        }


        _currentRuleRefreshingServer = info;

        servernetadr_t? netinfo = info.GetNetworkInfo();

        if (netinfo == null) {
            return;
        }

        _currentServerRequest = SteamMatchmakingServers.ServerRules(netinfo.Value.GetIP(), netinfo.Value.GetQueryPort(), _rulesResponse);
    }


    /// <summary>
    /// Called once per rule. Only four rule names are read, and a value that doesn't parse is
    /// stored as -1, which ServerListEntry shows as unknown for the wipe fields.
    /// </summary>
    private void OnRulesResponded(string pchRule, string pchValue) {
        switch (pchRule) {
            case "lastwipe":
                int lastWipe;

                if (!int.TryParse(pchValue, out lastWipe)) {
                    lastWipe = -1;
                }

                _currentRuleRefreshingServer.LastWipe = lastWipe;
                break;
            case "nextwipe":
                int nextWipe;
                if (!int.TryParse(pchValue, out nextWipe)) {
                    nextWipe = -1;
                }

                _currentRuleRefreshingServer.NextWipe = nextWipe;
                break;
            case "rpmc":
                int reportedPlayers;
                if (!int.TryParse(pchValue, out reportedPlayers)) {
                    reportedPlayers = -1;
                }

                _currentRuleRefreshingServer.ReportedPlayers = reportedPlayers;
                break;
            case "queuesize":
                int queue;
                if (!int.TryParse(pchValue, out queue)) {
                    queue = -1;
                }

                _currentRuleRefreshingServer.QueueSize = queue;
                break;
        }
    }

    /// <summary>
    /// Failure and completion both free the slot and ask the window to move its crawl on to the
    /// next server.
    /// </summary>
    private void OnRulesFailedToRespond() {
        _currentRuleRefreshingServer = null;

        _serverBrowserWindow.CrawlMoveNext();
    }

    private void OnRulesRefreshComplete() {
        _currentRuleRefreshingServer = null;

        _serverBrowserWindow.CrawlMoveNext();
    }


    public bool IsBlacklisted(string ip) {
        for (int i = 0; i < _serverBlacklist.Count; i++) {
            if (ip.Contains(_serverBlacklist[i])) {
                return true;
            }
        }
        return false;
    }


    public bool IsFeatured(string ip) {
        for (int i = 0; i < _featuredServerList.Count; i++) {
            if (ip.Contains(_featuredServerList[i])) {
                return true;
            }
        }

        return false;
    }
}
