/*
 * Runs the Steam API lifecycle for both the game client and the dedicated server. Initialize
 * starts the client API unless headless, registers server connection callbacks and starts a
 * coroutine that pumps Steam callbacks every frame for whichever side is up. InitializeServer
 * separately starts the game server, logs it on and hooks ticket validation.
 * InvalidateServerConfig pushes server rules and player lists to the master server. Auth tickets
 * go from RequestAuthTicket on the client to BeginAuthSession and the validation callback on the
 * server. Rich presence connect strings written on joining are what join requests later run as
 * console commands, and OnDestroy shuts both sides down.
 */
using System;
using UnityEngine;
using Steamworks;
using System.Collections;
using System.Net;

public class SteamworksManagerClient : Singleton<SteamworksManagerClient>
{
    public bool InitializedServer;
    public bool InitializedClient;

    /// <summary>
    /// Must be set before Initialize to skip the Steam client and get a server-only setup.
    /// </summary>
    public bool IsHeadlessServer;
    public const uint INADDR_ANY = 0x00000000;


    /// <summary>
    /// True between a successful ticket request and its first response callback; later responses
    /// are ignored.
    /// </summary>
    private bool _isWaitingOnAuthTicket;
    //Static for easy identification as a steam application and for presence
    public const uint STEAM_APP_ID = 393420;
	private uint ticketLength;

	//Client ticket
	private HAuthTicket _lastTicket;
	/// <summary>
	/// Scratch buffer for tickets; RequestAuthTicket returns a copy trimmed to ticketLength.
	/// </summary>
	private readonly byte[] _ticketBuffer;
    private HAuthTicket _clientAuthTicket;
	protected Callback<ValidateAuthTicketResponse_t> _validateAuthResponseCallback;
	private SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;

	// Callbacks and CallResults
	private Callback<GetAuthSessionTicketResponse_t> _getAuthSessionTicketCallback;
	private Callback<SteamServersConnected_t> _serversConnected;
    private Callback<SteamServerConnectFailure_t> _serversConnectFailure;
    private Callback<SteamServersDisconnected_t> _serversDisconnected;
    private Callback<GameRichPresenceJoinRequested_t> _richPresenceJoinRequest;
    private Callback<GameServerChangeRequested_t> _gameServerChangeRequest;

    public bool IsDownloading;
    public bool Ready;

    public Action OnClientInitialized;
    public Action OnServerInitialized;

    public SteamworksManagerClient()
    {
        _ticketBuffer = new byte[2048];
    }

    public void Initialize()
    {
        base.Awake();
        _isWaitingOnAuthTicket = false;

        if (!Packsize.Test())
        {
            Debug.LogError("Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }
        try
        {
            // Returns true when the game was not launched through Steam; Steam then relaunches it,
            // so this instance quits.
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(STEAM_APP_ID)))
            {
                // Restarting the app.
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e)
        {
            Debug.LogError("Could not load steam_api.dll/so/dylib.\n" + e, this);
            Application.Quit();
            return;
        }

        // A headless server never starts the client API, so no join or server-change callbacks are
        // registered and InitializedClient stays false.
        if (!IsHeadlessServer)
        {
            InitializedClient = SteamAPI.Init();
            if (!InitializedClient)
            {
                Debug.LogError("SteamAPI_Init() failed. Is Steam running?", this);
                Application.Quit();
            }
            else
            {
                Debug.Log("Steam client Initialized");

                if (_gameServerChangeRequest == null)
                {
                    _gameServerChangeRequest = Callback<GameServerChangeRequested_t>.Create(OnGameServerChangeRequested);
                }

                if (_richPresenceJoinRequest == null)
                {
                    _richPresenceJoinRequest = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
                }
            }
        }

        // Game server callbacks are registered on every run, but they only fire once the server
        // API is running and being pumped.
        if (_serversConnected == null)
        {
            _serversConnected = Callback<SteamServersConnected_t>.CreateGameServer(OnServersConnected);
        }

        if (_serversConnectFailure == null)
        {
            _serversConnectFailure = Callback<SteamServerConnectFailure_t>.CreateGameServer(OnServersConnectFail);
        }

        if (_serversDisconnected == null)
        {
            _serversDisconnected = Callback<SteamServersDisconnected_t>.CreateGameServer(OnServersDisconnected);
        }

        StartCoroutine(RunCallbacks());

        if (!IsHeadlessServer)
        {
            // Exactly one of the two actions is raised, chosen by IsHeadlessServer.
            OnClientInitialized.SafeInvoke();
        }
        else
        {
            OnServerInitialized.SafeInvoke();
        }
    }

    private void OnGameServerChangeRequested(GameServerChangeRequested_t param)
    {
        Debug.Log("GameServerChangeRequested_t " + param.m_rgchServer);
        if (param.m_rgchServer == null)
        {
            return;
        }

        if (param.m_rgchServer.StartsWith("+connect "))
        {
            Singleton<ConsoleManager>.Instance.ExecuteCommand(param.m_rgchServer.Substring(1));
        }
    }

    private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t param)
    {
        Debug.Log("GameRichPresenceJoinRequested_t " + param.m_rgchConnect);

        if (param.m_rgchConnect == null)
        {
            return;
        }

        // Same +connect handling as server-change requests, for friends joining through rich
        // presence.
        if (param.m_rgchConnect.StartsWith("+connect "))
        {
            Singleton<ConsoleManager>.Instance.ExecuteCommand(param.m_rgchConnect.Substring(1));
        }
    }

    public bool InitializeServer()
	{
        uint ip = SteamworksManagerClient.INADDR_ANY;
	    IPAddress serverBindIp;
        if (!string.IsNullOrEmpty(Singleton<GameManager>.Instance.ServerConfig.BoundIP))
        {
            if (IPAddress.TryParse(Singleton<GameManager>.Instance.ServerConfig.BoundIP, out serverBindIp))
            {
                byte[] addressBytes = serverBindIp.GetAddressBytes();
                if (addressBytes.Length == 4)
                {
                    ip = (uint)addressBytes[0] << 24 | (uint)addressBytes[1] << 16 | (uint)addressBytes[2] << 8 | addressBytes[3];
                }
            }
        }

	    // The config Port is passed as the game port and MasterServerPort as the query port;
	    // authentication and secure mode is requested.
	    InitializedServer = GameServer.Init(ip, 3565, (ushort) Singleton<GameManager>.Instance.ServerConfig.Port, (ushort) Singleton<GameManager>.Instance.ServerConfig.MasterServerPort, EServerMode.eServerModeAuthenticationAndSecure, 189.ToString());
        if (!InitializedServer)
        {
            Debug.LogError("SteamAPI_GameServer.Init() failed.", this);
            return false;
        }

        SteamGameServer.SetModDir("hurtworld");
        SteamGameServer.SetProduct("hurtworld");
        SteamGameServer.SetGameDescription("Hurtworld");
        SteamGameServer.SetDedicatedServer(true);

		string token = Singleton<GameManager>.Instance.ServerConfig.ServerAccountToken;
		// With an account token the server logs on as that persistent account; otherwise it logs
		// on anonymously.
		if (!string.IsNullOrEmpty (token)) {
			SteamGameServer.LogOn (token);
		} else {
		    SteamGameServer.LogOnAnonymous();
		}
        SteamGameServer.EnableHeartbeats(true);

        Debug.Log("Steam GameServer initialized");

        InitServerCallbacks();

        return true;
	}

    public void InvalidateServerConfig()
    {
        if (!InitializedServer)
        {
            return;
        }

        var gameManager = Singleton<GameManager>.Instance;
        var config = gameManager.ServerConfig;
        SteamGameServer.SetMaxPlayerCount(config.MaxPlayers);
        SteamGameServer.SetPasswordProtected(true);
        string serverName = Singleton<GameManager>.Instance.GetEffectiveGameName();
        SteamGameServer.SetServerName(serverName);

        SteamGameServer.SetMapName(config.FriendlyMapName);
        SteamGameServer.SetKeyValue("gametype", 189.ToString());
        int lastwipe = Singleton<GameSerializer>.Instance.CurrentSaveCreationTimestamp;
        // A zero or negative save timestamp is published as -1. For example, lastwipe 1000 with
        // WipeInterval 600 gives nextwipe 1600, while a negative interval or a missing lastwipe
        // gives -1.
        if (lastwipe <= 0)
        {
            lastwipe = -1;
        }
        SteamGameServer.SetKeyValue("lastwipe", lastwipe.ToString());

        int nextwipe = lastwipe + config.WipeInterval;
        if (lastwipe <= 0 || gameManager.ServerConfig.WipeInterval < 0)
        {
            nextwipe = -1;
        }
        SteamGameServer.SetKeyValue("nextwipe", nextwipe.ToString());
        SteamGameServer.SetKeyValue("queuesize", Singleton<GameManager>.Instance.GetQueueSize().ToString());
        SteamGameServer.SetKeyValue("rpmc", Singleton<GameManager>.Instance.GetPlayerCount().ToString());
        SteamGameServer.SetKeyValue("eac", config.EnforceEac.ToString());

        var sessions = Singleton<GameManager>.Instance.GetSessions();

        // Only connected sessions are listed, sessions for which CheckGirth returns true are left
        // out, and each listed player is reported with score 0.
        foreach (var onlinePlayer in sessions)
        {
            var session = onlinePlayer.Value;
            if (!session.Player.isConnected)
            {
                continue;
            }

            if (Singleton<GameManager>.Instance.CheckGirth(session.SteamId))
            {
                continue;
            }

            SteamGameServer.BUpdateUserData(session.SteamId, session.Identity.Name, 0);
        }

        // Pushes the updated rules and players to the master server now instead of waiting for the
        // next heartbeat.
        SteamGameServer.ForceHeartbeat();
    }

	public void InitServerCallbacks()
	{
		// Called from both InitializeServer and OnEnable. Before the server is up this does
		// nothing; once it is up, each call replaces the warning hook and the validation callback.
		if (!InitializedServer) 
		{
			return;
		}

        _steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
        SteamGameServerUtils.SetWarningMessageHook(_steamAPIWarningMessageHook);

		_validateAuthResponseCallback = Callback<ValidateAuthTicketResponse_t>.CreateGameServer (OnValidateAuthTicketResponse);
	}

    private void OnServersDisconnected(SteamServersDisconnected_t param)
    {
        Debug.LogFormat("SteamServersDisconnected: {0}", param.m_eResult.ToString());
    }

    private void OnServersConnectFail(SteamServerConnectFailure_t param)
    {
        Debug.LogFormat("SteamServerConnectFailure: {0}", param.m_eResult.ToString());
    }

    private void OnServersConnected(SteamServersConnected_t param)
    {
        Debug.LogFormat("SteamServerConnected");
        Ready = true;
    }

	private IEnumerator RunCallbacks()
	{
		while (true) 
		{
			// Pumps the server and client callback queues for whichever APIs are initialized; the
			// callbacks registered in this class, including ticket results, are delivered from
			// these calls.
			if (InitializedServer)
			{
				GameServer.RunCallbacks();
			}

			//The clients use API and tickets.
			if (InitializedClient)
			{
				SteamAPI.RunCallbacks();
			}

			yield return null;
		}
	}

	private void OnEnable ()
	{
		// Client hooks are added only if the client API is already up, and the null checks avoid
		// registering them twice across repeated enables.
		if (InitializedClient)
		{
			//Initialize SteamAPI debug warning hook
		    if (_steamAPIWarningMessageHook == null && InitializedClient)
		    {
                _steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
		        SteamClient.SetWarningMessageHook(_steamAPIWarningMessageHook);
		    }
            if (_getAuthSessionTicketCallback == null)
            {
                _getAuthSessionTicketCallback = Callback<GetAuthSessionTicketResponse_t>.Create(OnAuthTicketResponse);
            }             
		}
		InitServerCallbacks ();
	}

	public byte[] RequestAuthTicket()
	{
		// Only one outstanding ticket is kept: any previous one is cancelled before a new one is
		// requested.
		if (_lastTicket.m_HAuthTicket != 0)
		{
			SteamUser.CancelAuthTicket(_lastTicket);
			_lastTicket = new HAuthTicket();
		}

	    // A headless server requests its ticket from the game server API, and a client requests
	    // one for its user account.
	    _clientAuthTicket = IsHeadlessServer ? 
			SteamGameServer.GetAuthSessionTicket (_ticketBuffer, _ticketBuffer.Length, out ticketLength) : 
			SteamUser.GetAuthSessionTicket (_ticketBuffer, _ticketBuffer.Length, out ticketLength);

        if (_clientAuthTicket != HAuthTicket.Invalid)
        {
            _isWaitingOnAuthTicket = true;
            _lastTicket = _clientAuthTicket;
            Debug.Log("Auth ticket initial result " + _clientAuthTicket.m_HAuthTicket);
        }
        else
        {
            Debug.LogError("Auth ticket request returned invalid");
            return null;
        }

        // Copies only the ticketLength bytes Steam wrote, e.g. a 240-byte ticket yields a 240-byte
        // array from the 2048-byte buffer.
        var authTicket = new byte[ticketLength];
		Buffer.BlockCopy(_ticketBuffer, 0, authTicket, 0, (int)ticketLength);
		return authTicket;
	}

	private void OnAuthTicketResponse(GetAuthSessionTicketResponse_t param)
	{
        if (!_isWaitingOnAuthTicket)
        {
            return;
        }

        _isWaitingOnAuthTicket = false;

	    if (param.m_eResult != EResult.k_EResultOK)
	    {
            Debug.Log("Auth ticket failed response  " + param.m_hAuthTicket + " " + param.m_eResult);
            return;
	    }

        Debug.Log("Steam auth ticket valid");
    }

    public void ClientJoinedServer(string ip, int port)
    {
        if (!InitializedClient) { return; }

        // Written in the form the join handlers expect, so a friend's join request runs "connect
        // ip:port".
        SteamFriends.SetRichPresence("connect", string.Format("+connect {0}:{1}", ip, port));
        SteamFriends.SetRichPresence("status", "In a Server");
    }

    public void ClientDisconnectedFromServer()
    {
        if (!InitializedClient) { return; }

        SteamFriends.ClearRichPresence();
        SteamFriends.SetRichPresence("status", "In Menu");
    }

	public EBeginAuthSessionResult BeginAuthSession (byte[] authTicket, CSteamID steamId, int ticketLen = -1)
	{
		// A ticketLen of zero or less means the whole array is the ticket.
		var authResult = SteamGameServer.BeginAuthSession (authTicket, (ticketLen <= 0) ? authTicket.Length : ticketLen, steamId);
	    // On a duplicate request, any already-connected session for this Steam id is disconnected
	    // and its auth session ended; the duplicate result is still returned to the caller.
	    if (authResult == EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest)
	    {
	        var identity = Singleton<GameManager>.Instance.GetIdentity(steamId);
            if (identity != null && identity.ConnectedSession != null)
            {
                
                StartCoroutine(Singleton<GameManager>.Instance.DisconnectPlayerSync(identity.ConnectedSession.Player, "Duplicate connection for steamid"));
                SteamGameServer.EndAuthSession(steamId);
            }
        }

        return authResult;
    }

	public void EndAuthSession(CSteamID steamId)
	{
		SteamGameServer.EndAuthSession (steamId);
	}

	private void OnValidateAuthTicketResponse (ValidateAuthTicketResponse_t param)
	{
		// Validation results for server auth sessions are passed to GameManager along with the
		// owning account's id.
		Singleton<GameManager>.Instance.SteamTicketValidationResponse (param.m_SteamID, param.m_OwnerSteamID, param.m_eAuthSessionResponse);
	}

	public CSteamID GetSteamId ()
	{
		return SteamUser.GetSteamID ();
	}

	public override void OnDestroy ()
	{
        // The server is shut down first. Client cleanup follows only if the client API was
        // started, cancelling the last ticket before SteamAPI.Shutdown.
        base.OnDestroy();
		ShutdownServer ();

		if (!InitializedClient) 
		{
			return;
		}

		if (_lastTicket.m_HAuthTicket != 0)
		{
			SteamUser.CancelAuthTicket(_lastTicket);
		}

		SteamAPI.Shutdown ();
	}

	public void ShutdownServer()
	{
		if (InitializedServer) 
		{
			SteamGameServer.EnableHeartbeats(false);
			SteamGameServer.LogOff ();
			GameServer.Shutdown ();
		}
		// Cleared even when the server was not initialized, so RunCallbacks stops pumping the
		// server API.
		InitializedServer = false;
	}

	private static void SteamAPIDebugTextHook (int nSeverity, System.Text.StringBuilder pchDebugText)
	{
		Debug.LogWarning (pchDebugText);
	}

	public void CancelAuthTicket()
	{
		if (InitializedClient && _clientAuthTicket != HAuthTicket.Invalid)
		{
			SteamUser.CancelAuthTicket (_clientAuthTicket);
            // Reset so a second call does not cancel the same handle again.
            _clientAuthTicket = HAuthTicket.Invalid;
		}
	}

    public string GetFriendsName()
    {
        return SteamFriends.GetPersonaName();
    }
}
