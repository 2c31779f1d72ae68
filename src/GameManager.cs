/*
 * Runs the game's session lifecycle for both the dedicated server and the client: startup, hosting
 * a map, connecting to one, the fixed-rate network tick, player admission and teardown, and
 * shutdown. Awake and Start configure networking and begin periodic coroutines. Update advances a
 * shared scene-tick counter and steps every network entity toward it. A server accepts a player in
 * uLink_OnPlayerConnected and sends RPCInitClient. The client then loads the level and answers
 * RPCClientReady, and ClientReadyAsync validates, queues and spawns it. GameState is the shared
 * switch: most loops and RPC handlers check it first, and its setter fires OnGameStateChange and
 * retunes the frame rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using HurtworldSerialization;
using JetBrains.Annotations;
using Modding;
using Oxide.Core;
using Rewired;
using Steamworks;
using uLink;
using UnityEngine;
using Debug = UnityEngine.Debug;
using EasyAntiCheat.Server.Hydra;
using EasyAntiCheat.Server;
using NetworkPlayer = uLink.NetworkPlayer;
using Network = uLink.Network;
using BitStream = uLink.BitStream;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;
using NetworkConnectionError = uLink.NetworkConnectionError;
using NetworkDisconnection = uLink.NetworkDisconnection;
using System.IO;
using UnityEngine.SceneManagement;
using ClientStatus = EasyAntiCheat.Server.ClientStatus;

/// <summary>
/// Implements IULinkCoreCallback, so Awake registers it as Network.coreCallback and the networking
/// layer calls its uLink_* methods for server start and stop, connects and disconnects.
/// </summary>
public class GameManager : Singleton<GameManager>, IULinkCoreCallback
{
	public delegate void GameStateChangeEvent(EGameState oldState, EGameState newState);

	public delegate void PlayerSessionEvent(PlayerSession session);

	public delegate void ServerConfigAction(ServerConfig config);

	public bool SkipSharedEnvironment;

	public GameStateChangeEvent OnGameStateChange { get; set; }

	public Action OnConnectedToServer;

	public Action OnLevelLoadStart;

	public Action OnLevelLoadFinish;

	public Action OnServerInitialized;

	public Action OnDisconnectedFromServer;

	public ServerConfigAction OnServerConfigInvalidated;

	public Action OnGameReset;

	public Action OnQuit;

	public List<IPlayerConnectedCallback> OnPlayerConnected = new List<IPlayerConnectedCallback>();

	public List<IPlayerSpawnedCallback> OnPlayerSpawned = new List<IPlayerSpawnedCallback>();

	public List<IPlayerDisconnectedCallback> OnPlayerDisconnected = new List<IPlayerDisconnectedCallback>();

	public List<IPlayerDiedCallback> OnPlayerDied = new List<IPlayerDiedCallback>();

	/// <summary>
	/// Compared for equality against the value the server sends in RPCInitClient; any mismatch in
	/// either direction makes the client disconnect.
	/// </summary>
	public const int PROTOCOL_VERSION = 189;

	/// <summary>
	/// TickRate and TickSize describe the same clock: 20 ticks of 0.05 s make one second of scene
	/// time.
	/// </summary>
	public const int TickRate = 20;

	public const float TickSize = 0.05f;

	public const double TickSizeD = 0.05;

	public bool NoMouseLock = false;

	public int TargetFrameRate = -1;

	public int NetEventFutureTickOffset = 20;

	public string PrivateServerKey = "unassigned";

	public string GameName;

	public bool StrippingEnabled = true;

	public bool HeadlessBuild = false;

	public AssetBundle ShaderBundle;

	public Player CurrentPlayerInput;

	public GameManagerUtilities.ServerStatusFrame LastStatusFrame;

	public CSteamID LocalIdentifier;

	public string LicenceKey;

	public ServerConfig ServerConfig;

	/// <summary>
	/// Seconds of server time not yet turned into scene ticks. Update adds elapsed time and
	/// subtracts TickSize per tick, so a fraction of a tick carries over to the next frame.
	/// </summary>
	private double _updateAccum = 0.0;

	/// <summary>
	/// Checked for the per-session IsAdmin flag in ClientReadyAsync; starts with the same IDs as
	/// _globalAdmins and grows through SetAdmin.
	/// </summary>
	public HashSet<CSteamID> _admins;

	/// <summary>
	/// Steam IDs that skip the connection queue in ShouldQueue, added through SetReserved.
	/// </summary>
	public HashSet<CSteamID> _reservedSlots = new HashSet<CSteamID>();

	private bool _cancelConnectFlag;

	/// <summary>
	/// Written directly in a few places (Awake, RunStartupCommands) to bypass the GameState setter
	/// and its events.
	/// </summary>
	private EGameState _gameState;

	private double _lastUpdate = 0.0;

	private int _currentPort;

	private string _currentAddress;

	/// <summary>
	/// Count of sessions holding an active slot. Incremented when a session gets IsActiveSlot and
	/// decremented only when such a session disconnects, so it stays in step with that flag.
	/// </summary>
	public int _activePlayerCount = 0;

	/// <summary>
	/// Identities outlive sessions: a reconnecting Steam ID gets the same PlayerIdentity back from
	/// GetIdentityBySteamID until Disconnect replaces this map.
	/// </summary>
	private Dictionary<CSteamID, PlayerIdentity> _uniqueIdentifierMap = new Dictionary<CSteamID, PlayerIdentity>();

	/// <summary>
	/// The three session maps index the same PlayerSession objects by Steam ID, by the hash of the
	/// auth ticket and by connection. uLink_OnPlayerConnected fills all three and
	/// uLink_OnPlayerDisconnected removes from all three, so any new entry point must update them
	/// together.
	/// </summary>
	public Dictionary<CSteamID, PlayerSession> _steamIdSession = new Dictionary<CSteamID, PlayerSession>();

	public Dictionary<int, PlayerSession> _userTokenMap = new Dictionary<int, PlayerSession>();

	public Dictionary<NetworkPlayer, PlayerSession> _playerSessions = new Dictionary<NetworkPlayer, PlayerSession>();

	/// <summary>
	/// Sessions waiting for a slot, in arrival order. ProgressConnectionQueue admits from the
	/// front, and ClientReadyAsync reports each waiting player's 1-based position.
	/// </summary>
	public List<PlayerSession> _playerQueue = new List<PlayerSession>();

	/// <summary>
	/// True while a level loads or a disconnect is in flight. Host, Connect and Disconnect refuse
	/// to act while it is set.
	/// </summary>
	private bool _isLoading = false;

	/// <summary>
	/// Current scene tick shared by every network entity. The server seeds clients with it in
	/// RPCInitClient so both sides count from the same tick.
	/// </summary>
	public int _sceneTime = 0;

	private AssetBundle _levelAssetBundle;

	private EasyAntiCheatServer<NetworkPlayer> EACServer;

	/// <summary>
	/// One 1024-byte buffer shared by both EAC message RPCs. Every message is copied in and handed
	/// on before the handler returns, and larger messages are rejected.
	/// </summary>
	private byte[] _EACMessageBuffer = new byte[1024];

	private Coroutine _autoQuitCoroutine;

	/// <summary>
	/// Members skip the EAC check in ClientReadyAsync, are never kicked by EAC_HandleUserStatus and
	/// make CheckGirth return true.
	/// </summary>
	private HashSet<CSteamID> _globalAdmins;

	private bool _shuttingDown;

	public bool NoSteam = true;

	/// <summary>
	/// Unix seconds of the last player load, read by SteamHeartbeat to detect a server that has
	/// stayed empty.
	/// </summary>
	private int _lastConnectTime = 0;

	public IGameMode GameMode;

	public EntityReferenceCache FocusedPlayerReferenceCache;

	/// <summary>
	/// Client-side seconds spent waiting for structure sync in ClientLoadLevel. InQueue resets it,
	/// so queue updates from the server restart the 120-second limit.
	/// </summary>
	private int _structureSyncWaitCounter;

	public bool IsTimelockClosed;

	public bool UseLofiInEditor = true;

	private string _timeTillOpenText;

	private string _timeTillCloseText;

    public static int GetSceneTime()
	{
		// Static shortcuts that go through the singleton Instance, so they need the GameManager to
		// exist.
		return Instance._sceneTime;
	}

	public static void ResetSceneTime(int time)
	{
		Instance._sceneTime = time;
	}

    public GameObject FocusedPlayer
    {
        get;
        set;
    }

    public Version Version { get { return new Version(1, 0, 0, 6); } }

    public override void Awake()
    {
        // The plugin interface is initialised before anything else so its InitLogging hook can set
        // up logging ahead of the first Debug.Log below.
        Interface.Initialize();
        Interface.CallHook("InitLogging");
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        Network.coreCallback = this;

        if (HeadlessBuild)
        {
            // Headless builds turn off internal unconnected messages; client builds leave the
            // default.
            Network.config.allowInternalUnconnectedMessages = false;
        }

        Network.config.sendBufferSize = 30000;

        Debug.Log(
            string.Format("Starting Game. Save Version: {0}\tProtocol Version: {1}\tSend Buffer Size: {2}", Version,
                          PROTOCOL_VERSION, Network.config.sendBufferSize));

        // Registers read and write handlers for HNetworkViewID, in nullable and array forms, under
        // a fixed type code. This lets RPCs and bit streams carry view IDs as arguments.
        BitStreamCodec.AddAndMakeNullableAndArray<HNetworkViewID>(
            new BitStreamCodec.Deserializer(HNetworkViewID._ReadNetworkViewID),
            new BitStreamCodec.Serializer(HNetworkViewID._WriteNetworkViewID),
            (BitStreamTypeCode)62, true);

        // A client build starts in Ready, so Update will not run RunStartupCommands until Start
        // moves it to None after EAC initialisation. A headless build starts in None and runs
        // startup commands on its first Update.
        _gameState = HeadlessBuild ? EGameState.None : EGameState.Ready;
        _isLoading = false;
        _sceneTime = 0;
        _lastUpdate = NetworkTime.serverTime;

        // Warns when TickSize is not a whole number of physics steps. Example: a fixedDeltaTime of
        // 0.02 gives 2.5, so the fractional part 0.5 exceeds 0.1 and warns; 0.025 gives exactly
        // 2.0 and stays silent.
        if (TickSize / Time.fixedDeltaTime - (int)(TickSize / Time.fixedDeltaTime) > 0.1f)
        {
            Debug.LogWarning("FixedUpdate should be divisible by ticksize " + (TickSize / Time.fixedDeltaTime));
        }

        base.Awake();

        // _globalAdmins and _admins start with the same fixed IDs, but only _admins can change
        // later, through SetAdmin.
        _globalAdmins = new HashSet<CSteamID>
        {
            new CSteamID( 76561197960788238UL ),
            new CSteamID( 76561197988729414UL ),
            new CSteamID( 76561197992846872UL ),
            new CSteamID( 76561198003514207UL ),
            new CSteamID( 76561198270956049UL ),
            new CSteamID( 76561198305217785UL ),
            new CSteamID( 76561198312845268UL ),
            new CSteamID( 76561197960287930UL ),
            new CSteamID( 76561198814747110UL ),
            new CSteamID( 76561197972776158UL ),
            new CSteamID( 76561198069680606UL )
        };

        _admins = new HashSet<CSteamID>
		{
			new CSteamID( 76561197960788238UL ),
		    new CSteamID(76561197988729414UL),
            new CSteamID( 76561197992846872UL ),
            new CSteamID( 76561198003514207UL ),
            new CSteamID( 76561198270956049UL ),
            new CSteamID( 76561198305217785UL ),
            new CSteamID( 76561198312845268UL ),
            new CSteamID( 76561197960287930UL ),
            new CSteamID( 76561198814747110UL ),
			new CSteamID( 76561197972776158UL ),
            new CSteamID( 76561198069680606UL )
        };

        // Default Server Config
        ServerConfig = new ServerConfig();
        ServerConfig.GameName = ConfigurationManager.GetString("GameName", ServerConfig.GameName);

        // When Application.genuine is false, Awake ends here, so the Steam and input setup below
        // never runs.
        if (!Application.genuine)
        {
            Application.Quit();
            return;
        }

        // Any command-line argument containing "-force-feature" makes IsCommandArgsSafe return
        // false and requests a quit. Awake still finishes the remaining setup in this frame.
        if (!IsCommandArgsSafe())
        {
            Debug.LogError("Restricted command line argument detected, shutting down");
            Application.Quit();
        }

        Network.config.timeoutDelay = 60f;
        // The targetFrameRate set here is overwritten to -1 a few lines later. Later values come
        // from StateChangedLocal or InvalidateServerConfig.
        Application.targetFrameRate = TargetFrameRate;
        ClassInstancePool.Instance.EagerAllocate();

        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = -1;

        Log.SetOut(Console.Out);
        Log.Level = LogLevel.Debug;

        if (!HeadlessBuild)
        {
            CurrentPlayerInput = ReInput.players.GetPlayer(0);
            SpriteResourceLoader.Initialize();
        }

        SteamworksManagerClient.Instance.Initialize();

        // A client quits when Steam did not initialise. A headless server continues here and only
        // fails later, when HostAsync calls InitializeServer.
        if (!SteamworksManagerClient.Instance.IsHeadlessServer && !SteamworksManagerClient.Instance.InitializedClient)
        {
            Debug.Log("Steam failed to initialize, quitting");
            Quit();
        }

        if (!HeadlessBuild)
        {
            LocalIdentifier = SteamworksManagerClient.Instance.GetSteamId();
        }
    }

    private void Start()
	{
        // All three coroutines loop for the lifetime of this object. Each wakes every 10 seconds
        // and skips its work unless the game is Hosting.
        StartCoroutine(RuntimeExec());
        StartCoroutine(PingLimit());
        StartCoroutine(SteamHeartbeat());
        // assign any root-levels to dontdestroyonload
        Transform[] rootTransforms = FindObjectsOfType<Transform>();

        foreach (Transform rootTrans in rootTransforms)
        {
            if (rootTrans == rootTrans.root)
            {
                DontDestroyOnLoad(rootTrans.gameObject);
            }
        }

        if (!HeadlessBuild)
        {
            // On clients GameState reaches None, and so runs startup commands, only after EAC
            // reports success in InitEAC or when EAC is not active. A failed EAC load leaves the
            // client in Ready with an error prompt.
            if (EasyAntiCheat.Client.Hydra.Runtime.IsActive())
            {
                StartCoroutine(InitEAC());
            }
            else
            {
                PromptPanel.Instance.Info("EAC Not Enabled");
                Debug.LogWarning("EAC Not Enabled");
                GameState = EGameState.None;
            }
        }
	}

	/// <summary>
	/// Scans every argument as a substring, so "-force-feature" matches anywhere inside an
	/// argument, not only as a whole argument.
	/// </summary>
	public bool IsCommandArgsSafe()
	{
		foreach (string arg in Environment.GetCommandLineArgs())
		{
			if (arg.Contains("-force-feature"))
			{
				return false;
			}
		}

		return true;
	}

	public IEnumerator InitEAC()
	{
		EACClientManager.Instance.StartInit();
		LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Easy AntiCheat");

		// Polls once per frame until the EAC client manager publishes a result; nothing here
		// limits how long that takes.
		while (EACClientManager.Instance.Result == null)
		{
			yield return null;
		}

		if (EACClientManager.Instance.Result != EasyAntiCheat.Client.LoadResult.Success)
		{
			PromptPanel.Instance.EACError(EACClientManager.Instance.ResultMessage);
		}
		else
		{
			PromptPanel.Instance.ClosePrompt();
			GameState = EGameState.None;
		}
	}

	/// <summary>
	/// Returns 0 until ConnectionTime has been set to a positive value, which ClientReadyAsync does
	/// only once the player has fully spawned.
	/// </summary>
	public float GetConnectedTime(PlayerSession session)
	{
		float cTime = Time.time;
		float sTime = session.ConnectionTime;

		if (sTime > 0)
		{
			return cTime - sTime;
		}

		return 0f;
	}

	/// <summary>
	/// Ping strike counter: each 10-second pass adds 2 for a connected player whose averagePing
	/// exceeds MaxPing after 300 seconds connected, and removes 1 otherwise, down to 0. A player is
	/// kicked once the count exceeds 10, so from zero it takes six consecutive bad passes (2, 4,
	/// ... 12), about one minute.
	/// </summary>
	private IEnumerator PingLimit()
    {
        WaitForSeconds waiter = new WaitForSeconds(10f);
        while (true)
        {
            yield return waiter;
            // The RPC dump is flushed on every pass, whether or not this process is hosting.
            HNetworkManager.Instance.FlushRPCDump();
            if (GameState != EGameState.Hosting)
            {
                continue;
            }

            // This is ultimately to prevent speed hackers
            try
            {
                // A MaxPing of 999 or more turns the check off completely.
                if (ServerConfig.MaxPing >= 999)
                {
                    continue;
                }

                foreach (KeyValuePair<NetworkPlayer, PlayerSession> pair in _playerSessions)
                {
                    float time = GetConnectedTime(pair.Value);
                    NetworkPlayer player = pair.Key;

                    if (player.isConnected && pair.Key.averagePing > ServerConfig.MaxPing && time > 300)
                    {
                        pair.Value.PingStrikes += 2;
                    }
                    else if (pair.Value.PingStrikes > 0)
                    {
                        pair.Value.PingStrikes--;
                    }

                    if (pair.Value.PingStrikes > 10)
                    {
                        PlayerSession session = GetSession(pair.Key);

                        if (session != null && !session.IsAdmin)
                        {
                            StartCoroutine(DisconnectPlayerSync(pair.Key, "Your ping is too high to play on this server"));
                            // Stops the pass after starting one kick, so at most one player is
                            // dropped per 10 seconds. Remaining players are checked again on the
                            // next pass.
                            break;
                        }
                    }
                }
            }

            catch (Exception)
            {

            }
        }
    }

	private IEnumerator RuntimeExec()
	{
		WaitForSeconds waiter = new WaitForSeconds(10f);
		// The command file sits one directory above the data folder, next to autoexec.cfg.
		string runtimeExecPath = string.Format("{0}/../runtimeexec.cfg", Application.dataPath);

		while (true)
		{
			yield return waiter;

			if (GameState != EGameState.Hosting)
			{
				continue;
			}

			try
			{
				if (!File.Exists(runtimeExecPath))
				{
					continue;
				}

				// Executes before deleting, so each dropped file runs once. If execution throws,
				// the delete is skipped and the same file runs again 10 seconds later.
				GameManagerUtilities.ExecuteFile(runtimeExecPath);
				File.Delete(runtimeExecPath);
			}

			catch (Exception e)
			{
                UnityEngine.Debug.Log("Exception in runtimeExec " + e.Message + e.StackTrace);
			}
		}
	}

	private IEnumerator SteamHeartbeat()
	{
		// Runs only in headless builds; a client exits the coroutine at once.
		if (!HeadlessBuild)
		{
			yield break;
		}

		// Seeding the last-connect time 1800 seconds ahead means an empty server restarts no
		// sooner than 5400 seconds after start (1800 + 3600). After that, the limit is one hour
		// since the last player loaded.
		_lastConnectTime = DateTimeX.ToUtcInt(DateTime.UtcNow) + 1800;

		WaitForSeconds waiter = new WaitForSeconds(10f);
		// Waits an extra 30 seconds before the first check so Steam can finish logging on.
		yield return new WaitForSeconds(30f);

		while (true)
		{
			yield return waiter;

			if (GameState != EGameState.Hosting)
			{
				continue;
			}

			if (!SteamGameServer.BLoggedOn())
			{
				Debug.LogError("SteamGameServer.BLoggedOn() returned false!");
			}

			if (!SteamworksManagerClient.Instance.InitializedServer)
			{
				Debug.LogError("SteamworksManagerClient.Instance.InitializedServer was false!");
			}

			// Only runs the restart when AggressiveEmptyRestart is on and no player holds an
			// active slot; queued players do not count.
			if (ServerConfig.AggressiveEmptyRestart && GetPlayerCount() == 0)
			{
				int currentSteamTime = DateTimeX.ToUtcInt(DateTime.UtcNow);

				if (_lastConnectTime + 3600 < currentSteamTime)
				{
					Debug.Log("Detected suspicious emptiness - attempting Aggressive Restart");
					ConsoleManager.Instance.ExecuteCommand("quit");
				}
			}
		}
	}

	/// <summary>
	/// A positive shutdownTime replaces any countdown already running with a new SlowShutdown; zero
	/// or less starts Shutdown immediately with the default reason.
	/// </summary>
	public void Quit(int shutdownTime = 0)
	{
		if (shutdownTime > 0)
		{
			CancelQuit();
			_autoQuitCoroutine = StartCoroutine(SlowShutdown(shutdownTime));
		}

		else
		{
			StartCoroutine(Shutdown("Server Restarting"));
		}
	}

	/// <summary>
	/// Only stops a countdown started by Quit with a positive time; an immediate Shutdown cannot be
	/// cancelled here.
	/// </summary>
	public void CancelQuit()
	{
		if (_autoQuitCoroutine != null && Network.isServer)
		{
			ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage("Server Shutdown Aborted", Color.red));
			StopCoroutine(_autoQuitCoroutine);

			_autoQuitCoroutine = null;
		}
	}

	/// <summary>
	/// Waits silently until warningTime seconds remain, then announces every 30 seconds. Example:
	/// time 600 waits 300 s, then announces at 300, 270 ... 30 seconds left (ten messages) before
	/// shutting down. Time 100 announces at 100, 70, 40 and 10, so it ends about 120 s after the
	/// call.
	/// </summary>
	private IEnumerator SlowShutdown(int time, int warningTime = 300)
	{
		if (time > warningTime)
		{
			WaitForSeconds waiter = new WaitForSeconds(time - warningTime);
			// DateTime.Now is local time, so the logged shutdown time is in the server's local
			// clock.
			DateTime shutdownTime = DateTime.Now + new TimeSpan(0, 0, 0, time);
			Debug.Log(string.Format("Will Auto Shutdown at {0}", shutdownTime));

			yield return waiter;
		}
		else
		{
			warningTime = time;
		}

		WaitForSeconds countdown = new WaitForSeconds(30f);

		while (warningTime > 0)
		{
			TimeSpan countDownTime = new TimeSpan(0, 0, 0, warningTime);
			
			if (Network.isServer)
			{
				ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage(string.Format("Server Shutting down in {0}", countDownTime), Color.red));
			}
			else
			{
				ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage(string.Format("Shutting down in {0}", countDownTime), Color.red));
			}	
			warningTime -= 30;
			yield return countdown;
		}

		ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage("Shutting down..."));
		yield return new WaitForSeconds(1f);
		// The final step runs Shutdown with its default reason, which every remaining player
		// receives as the kick message.
		StartCoroutine(Shutdown());
	}
    public IEnumerator Shutdown(string reason = "Server Restarting")
	{
		// Set first so uLink_OnPlayerConnected rejects new joins and Update's auto-wipe does not
		// trigger a second shutdown while players are being saved.
		_shuttingDown = true;

		WaitForSeconds waiter = new WaitForSeconds(1f);

		Dictionary<CSteamID, PlayerIdentity>.Enumerator identityEnumerator;
		Dictionary<NetworkPlayer, PlayerSession>.Enumerator sessionEnumerator;

		if (GameState == EGameState.Hosting)
		{
			sessionEnumerator = _playerSessions.GetEnumerator();

			while (sessionEnumerator.MoveNext())
			{
				// Each kick is its own coroutine. The session entries are removed later by
				// uLink_OnPlayerDisconnected, which is what the wait loop below watches.
				StartCoroutine(DisconnectPlayerSync(sessionEnumerator.Current.Value.Player, reason));
			}

			int counter = 0;

			// Polls once per second for about 11 seconds for every session to leave.
			while ((_playerSessions.Count > 0) && (counter <= 10))
			{
				yield return waiter;
				counter++;
			}

			if (counter >= 10)
			{
				Debug.LogWarning("Shutdown took a long time! Player saves were possibly missed. Session count is " + _playerSessions.Count);
			}

			identityEnumerator = _uniqueIdentifierMap.GetEnumerator();

			while (identityEnumerator.MoveNext())
			{
				// Writes each known identity back from its world entity, including players still
				// loaded only through the combat-log timeout.
				identityEnumerator.Current.Value.WriteFromEntity(false);
			}

			try
			{
				GameSerializer.Instance.CancelCurrentSave();
				// SaveServer returns an iterator, and a single MoveNext runs only its first step
				// before ForceQuit. ForceQuit logs an error if GameSerializer still reports a save
				// in progress.
				var saveProcess = GameSerializer.Instance.SaveServer("autosave_" + ServerConfig.Map, false);
				saveProcess.MoveNext();
			}

			catch (Exception e)
			{
                UnityEngine.Debug.Log("Exception in shutdown " + e.Message + e.StackTrace);
			}
		}

		ForceQuit();
	}

	public static void ForceQuit()
	{
		if (GameSerializer.Instance.IsSaving())
		{
			Debug.LogError("Quitting while there is still a save in progress!");
		}

		Application.Quit();
	}

	private void Update()
	{
		// A state of None means startup commands are pending; RunStartupCommands moves the state
		// to Ready, so this runs once per entry into None.
		if (_gameState == EGameState.None)
		{
			RunStartupCommands();
		}

		double serverTime = NetworkTime.serverTime;

		// Outside the four networked states only the time reference is kept current, so no backlog
		// of time builds up before hosting or joining.
		if (GameState != EGameState.ClientReady && GameState != EGameState.Hosting && GameState != EGameState.ClientPending && GameState != EGameState.ClientPlaying)
		{
			_lastUpdate = serverTime;
			return;
		}

		EACServerTick();

		ProgressConnectionQueue();

		// Wipe check: once the current save is older than WipeInterval seconds (both values must
		// be positive), an AutoWipe server issues quit once, guarded by _shuttingDown.
		if (ServerConfig.WipeInterval > 0 && GameSerializer.Instance.CurrentSaveCreationTimestamp > 0 && DateTimeX.ToUtcInt(DateTime.UtcNow) > GameSerializer.Instance.CurrentSaveCreationTimestamp + ServerConfig.WipeInterval)
		{
			if (ServerConfig.AutoWipe && !_shuttingDown)
			{
				Debug.LogWarning("Shutting down due to scheduled wipe.");
				ConsoleManager.Instance.ExecuteCommand("quit");
				ConsoleManager.Instance.ExecuteCommand("adminmessage Server shutting down for wipe...");
			}
		}

		_updateAccum = _updateAccum + (serverTime - _lastUpdate);

		// Catch-up guard: a backlog over five ticks (0.25 s) is drained down to at most two ticks
		// by advancing _sceneTime without stepping entities. Example: 0.42 s advances seven ticks
		// and leaves 0.07, and the loop below then runs one real tick and carries 0.02.
		if (_updateAccum > TickSize * 5)
		{
			while (_updateAccum > TickSize * 2)
			{
				_sceneTime++;
				_updateAccum -= TickSize;
			}
		}

		_lastUpdate = serverTime;

		// One enumerator is shared by all ticks of this frame. The first tick steps each entity
		// all the way up to _sceneTime, so a single pass brings everything level.
		var networkBehaviourIterator = RefTrackedBehavior<NetworkEntityManagerBase>.GetEnumerator();

		while (_updateAccum > TickSize)
		{
			_sceneTime++;

			while (networkBehaviourIterator.MoveNext())
			{
				NetworkEntityManagerBase networkEntityManager = networkBehaviourIterator.Current.Value;

				// Only entities owned here or marked TickLocally are stepped, and an EntityTime of
				// -1 marks an entity that is not yet running.
				if (!networkEntityManager.IsMine && !networkEntityManager.TickLocally || networkEntityManager.EntityTime == -1)
				{
					continue;
				}

				// An entity more than five ticks behind jumps to one tick before the scene, so it
				// replays a single tick instead of a long backlog.
				if (_sceneTime - networkEntityManager.EntityTime > 5)
				{
					networkEntityManager.SkipToTime(_sceneTime - 1);
				}

				while (networkEntityManager.EntityTime < _sceneTime)
				{
					int currentEntityTime = networkEntityManager.EntityTime;
					networkEntityManager.NetworkUpdate(TickSize);

					// If NetworkUpdate did not move EntityTime forward, stepping stops for this
					// entity so the frame cannot spin forever on it.
					if (currentEntityTime == networkEntityManager.EntityTime)
					{
						break;
					}
				}
			}

			_updateAccum -= TickSize;
		}
	}

	/// <summary>
	/// Admits at most one queued session per frame, and only while an active slot is free. A
	/// disconnected session at the head is discarded without taking a slot.
	/// </summary>
	private void ProgressConnectionQueue()
	{
		if (_activePlayerCount >= ServerConfig.MaxPlayers)
		{
			return;
		}

		if (_playerQueue.Count == 0)
		{
			return;
		}

		PlayerSession session = _playerQueue[0];
		_playerQueue.RemoveAt(0);

		if (session == null || !session.Player.isConnected)
		{
			return;
		}

		_activePlayerCount++;
	    session.IsActiveSlot = true;
	}

	/// <summary>
	/// Moves a queued player straight into an active slot, even when that pushes the active count
	/// above MaxPlayers. Returns false when the Steam ID has no session or is not in the queue.
	/// </summary>
	public bool JumpQueue(CSteamID steamId)
    {
	    PlayerSession session = _playerSessions.Values.FirstOrDefault(x => x.SteamId == steamId);

	    if (session == null)
	    {
	        return false;            
	    }

	    if (_playerQueue.Remove(session))
	    {
            _activePlayerCount++;
            session.IsActiveSlot = true;
            return true;
        }

	    return false;
    }

	private void EACServerTick()
	{
		if (EACServer != null)
		{
			// Lets the EAC server process client state first, then drains every message it wants
			// sent to clients.
			EACServer.HandleClientUpdates();

			while (true)
			{
				NetworkPlayer networkPlayer;
				byte[] clientMessage;
				int clientMessageSize;

				if (!EACServer.PopNetworkMessage(out networkPlayer, out clientMessage, out clientMessageSize))
				{
					break;
				}

				// Messages for players who have already dropped are discarded rather than sent.
				if (!networkPlayer.isConnected)
				{
					continue;
				}

				BitStreamPooled stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
				// A 16-bit length comes before the payload, so EACFromServerMessage on the client
				// knows how many bytes to read into its 1024-byte buffer.
				stream.Stream.WriteUInt16((ushort)clientMessageSize);
				stream.Stream.WriteBytes(clientMessageSize, clientMessage);
                RPCS("EACFromServerMessage", networkPlayer, false, stream);
			}
		}
	}

	private void RunStartupCommands()
	{
		// Setting the field directly leaves the None-to-Ready change out of OnGameStateChange.
		_gameState = EGameState.Ready;

		string[] commandLineArgs = Environment.GetCommandLineArgs();
		int execIndex = Array.IndexOf(commandLineArgs, "-exec");

		if (execIndex != -1 && commandLineArgs.Length > execIndex + 1)
		{
			// The argument after -exec holds console commands separated by semicolons. Empty
			// pieces are skipped, so "a;;b" runs a then b.
			string[] commands = commandLineArgs[execIndex + 1].Split(';');

			foreach (string command in commands)
			{
				if (!string.IsNullOrEmpty(command))
				{
					ConsoleManager.Instance.ExecuteCommand(command);
				}
			}
		}

		int connectIndex = Array.IndexOf(commandLineArgs, "+connect");

		// A +connect argument becomes a "connect" console command with the next argument passed
		// through unchanged.
		if (connectIndex != -1 && commandLineArgs.Length > connectIndex + 1)
		{
			ConsoleManager.Instance.ExecuteCommand("connect " + commandLineArgs[connectIndex + 1]);
		}

		string autoExecPath = string.Format("{0}/../autoexec.cfg", Application.dataPath);

		if (!File.Exists(autoExecPath))
		{
			return;
		}

		Debug.Log("Loaded autoexec.cfg");
		GameManagerUtilities.ExecuteFile(autoExecPath);
	}

	public void Host(int port, string loadGame = null, string levelName = "nullius")
	{
		// Lowercasing comes before everything else, so map paths, the "w-" workshop prefix test
		// and the autosave name all use the lowercase level name.
		levelName = levelName.ToLower();

		if (_isLoading)
		{
			Debug.Log("Cannot change game state while loading level or disconnecting");
			return;
		}

		Exception exception;

		// Hosting stops before any network work if the save directory cannot be written, since the
		// server saves there when it shuts down.
		if (!SerializationUtilities.HasWritePermissionOnSaveDir(out exception))
		{
			Debug.LogError(string.Format("Unable to host - make sure you have sufficient file permissions in game directory.\n{0}", exception));
			return;
		}

		ServerConfig.Port = port;

		if (!string.IsNullOrEmpty(ServerConfig.BoundIP))
		{
			Network.config.localIP = ServerConfig.BoundIP;
		}

		// The actual hosting is asynchronous. The seeded time and Port are set at once, while the
		// level loads over the following frames.
		StartCoroutine(HostAsync(port, loadGame, levelName));
		TimeManager.Instance.SeedTime(NetworkTime.serverTime);
		ServerConfig.Port = port;
	}

	private IEnumerator HostAsync(int port, string loadGame, string levelName)
	{
		// Any earlier session is torn down first, and the tick counters restart from zero for the
		// new server.
		yield return StartCoroutine(EnsureDisconnected());
		_updateAccum = 0.0;
		_sceneTime = 0;

		// Without a Steam game server the process quits instead of hosting.
		if (!SteamworksManagerClient.Instance.InitializeServer())
		{
            Disconnect();
            Quit();
			yield break;
		}

		yield return ModManagerServer.Instance.StartCoroutine(ModManagerServer.Instance.LoadDependancies());

		if (OnLevelLoadStart != null)
		{
			OnLevelLoadStart();
		}

		yield return new WaitForSeconds(1f);

		string pathToLevel = ModUtilities.GetMapPath(levelName);
		string sceneName = levelName;

		// A level name of the form "w-<number>" means a workshop map. For "w-12345" the map is
		// downloaded as item 12345, loaded from "<InstallFolder>/12345.<platform>.map", and the
		// scene name comes from the item metadata instead of the level name.
		if (levelName.StartsWith("w-"))
		{
			string id = levelName.Substring(2);
			ulong publishedFileId;
			if (!ulong.TryParse(id, out publishedFileId))
			{
				Debug.Log("Invalid workshop id " + id);
				ForceQuit();
				yield break;
			}

			SteamGameServerUGCDownloadRequestServer downloadRequest = new SteamGameServerUGCDownloadRequestServer(publishedFileId, false);

			// Polls the download once per second and mirrors its progress and status text on the
			// loading screen.
			while (!downloadRequest.HasCompleted())
			{
				downloadRequest.RefreshProgress();
				LevelLoadingText.LoadingProgress = downloadRequest.GetProgress();
				LevelLoadingText.LoadingText = downloadRequest.StatusString;
				Debug.Log(LevelLoadingText.LoadingText);
				yield return new WaitForSeconds(1f);
			}

			if (downloadRequest.State == SteamGameServerUGCDownloadRequestServer.EDownloadRequestState.Failed)
			{
				Debug.Log("Downloading workshop map failed " + id);
				ForceQuit();
				yield break;
			}

			pathToLevel = string.Format("{0}{3}{1}.{2}.map", downloadRequest.InstallFolder, publishedFileId, ModUtilities.GetPlatformString(), Path.DirectorySeparatorChar);

			if (!File.Exists(pathToLevel))
			{
				Debug.Log("File missing from map depot, expected " + pathToLevel);
				ForceQuit();
				yield break;
			}

			sceneName = downloadRequest.Metadata;
			Debug.Log("Map scene name " + sceneName);
		}

		if (!File.Exists(pathToLevel))
		{
			Debug.Log("Map doesn't exist at path " + pathToLevel);
			ForceQuit();
			yield break;
		}

		ServerConfig.FriendlyMapName = sceneName;
		ServerConfig.Map = levelName;

		// The EAC server is created before the network starts listening, so status callbacks reach
		// EAC_HandleUserStatus from the first connection on.
		EACServer = new EasyAntiCheatServer<NetworkPlayer>(EAC_HandleUserStatus, 30, "Hurtworld.Server");
		Log.Level = LogLevel.Info;

		// The connection limit includes the queue, so with MaxPlayers 50 and ConnectionQueueSize
		// 10 up to 60 clients can connect and the extra 10 wait in _playerQueue.
		NetworkConnectionError error = Network.InitializeServer(ServerConfig.MaxPlayers + ServerConfig.ConnectionQueueSize, port);
		_lastUpdate = NetworkTime.serverTime;

		if (error == NetworkConnectionError.NoError)
		{
			_currentPort = port;

			ConsoleManager.SendLog("Listening on port " + port + ".");

			// Pauses about two seconds (four waits of 0.5 s) after the socket opens before loading
			// the level.
			for (int i = 0; i < 4; i++)
			{
				yield return new WaitForSeconds(0.5f);
			}

			yield return StartCoroutine(LoadLevel(pathToLevel, sceneName));

			// Maps must register a LevelRootRegister; without one the server quits, although this
			// coroutine keeps running through the next steps.
			if (RuntimeAssetManager.Instance.LevelRoot == null)
			{
				Debug.LogError("Level root not assigned by map, ensure you have LevelRootRegister in the root of the map. Quitting");
				ForceQuit();
			}

			InitializeLoadedObjects(true);

			if (!RuntimeAssetManager.Instance.LoadNavmesh())
			{
				Debug.LogError("No navmesh loaded, creatures won't be able to move.");
			}

			yield return new WaitForSeconds(0.5f);

			// An explicit save name wins; otherwise the server loads "autosave_<level>", the name
			// Shutdown and ChangeLevelAsync write to.
			if (!string.IsNullOrEmpty(loadGame))
			{
				LoadServer(loadGame);
			}
			else
			{
				LoadServer("autosave_" + levelName);
			}

			// Hosting is set only after the save has loaded. ClientReadyAsync waits for this state
			// before admitting any player.
			GameState = EGameState.Hosting;

			if (OnLevelLoadFinish != null)
			{
				OnLevelLoadFinish();
			}

			GameMode.OnLevelLoadedServer();

			GlobalItemManager.Instance.DestroyOrphanedItems();
		}
		else
		{
			Disconnect();
		}

		// Both steps run whether or not the server started. InvalidateServerConfig does nothing
		// unless the state is Hosting.
		InvalidateServerConfig();
		Interface.CallHook("IOnServerInitialized");
	}

	/// <summary>
	/// Shared by server and client once the level scene is loaded. The order matters: asset
	/// overrides and proxies are resolved before the game mode, the network prefab list is rebuilt
	/// after it, and pools are created last from that list.
	/// </summary>
	public void InitializeLoadedObjects(bool forServer)
	{
		try
		{
			var configuration = LevelRootRegister.LevelInstance.LevelWorkshopConfiguration;

			if (configuration != null)
			{
				configuration.AssetManifest.RegisterInDB();
			}

			RuntimeHurtDB.Instance.ApplyAssetOverrides();

			RuntimeAssetManager.Instance.ResolveProxies();
			RuntimeHurtDB.Instance.ResolveProxyReferences();

			// CheckGameMode sets GameMode, which OnLevelLoadedCommon and the later server steps
			// use.
			if (!CheckGameMode())
			{
				throw new Exception("Failed to initialise Game Mode!");
			}

			GameMode.OnLevelLoadedCommon();

			NetworkObjectPool.Instance.DestroyAllPools();

			NetworkObjectPool.Instance.NetworkPrefabObjects.Clear();

			RuntimeHurtDB.Instance.ResetIndexLists();
			RuntimeHurtDB.Instance.GetOrderedGameObjectsWithComponent<NetworkInstantiateConfig>(NetworkObjectPool.Instance.NetworkPrefabObjects);

			ConstructionAttachmentManager.Instance.Initialize();
			GlobalItemManager.Instance.Initialize();

			RuntimeHurtDB.Instance.InitializeIndexLookupForType<EntityBinaryEffect>();
			RuntimeHurtDB.Instance.InitializeIndexLookupForType<EntityFluidEffectKey>();
			WindowManager.Instance.InitializeWindows();

			ItemDisplayDataManager.Instance.Initialize();

			NetworkObjectPool.Instance.InitializePools(forServer);

			LevelRootRegister.LevelInstance.OnLevelLoadFinished();

			// Only the server strips proxies from its network object pools.
			if (forServer)
			{
				NetworkObjectPool.Instance.StripProxies();
			}
		}
		catch (Exception e)
		{
			// A failure part way through leaves the level half set up, so the client disconnects
			// and the server quits instead of continuing.
			if (!forServer)
			{
				Disconnect();
			}
			else
			{
                Quit();
            }

			Debug.LogError("Exception caught in InitializeLoadedObjects, aborting!");
			Debug.LogException(e);
		}
		finally
		{
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Server only: saves GameName to configuration, applies TargetFPS, updates Steam, then sends
	/// the client view of the config. With a null session it goes to every client; otherwise only
	/// to that session's player.
	/// </summary>
	public void InvalidateServerConfig(PlayerSession session = null)
	{
		if (GameState != EGameState.Hosting)
		{
			return;
		}

		ConfigurationManager.SetString("GameName", ServerConfig.GameName);
		Application.targetFrameRate = ServerConfig.TargetFPS;
		SteamworksManagerClient.Instance.InvalidateServerConfig();

		BitStreamPooled stream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
		ServerConfig.WriteToStreamForClient(stream.Stream);

		if (session == null)
		{
            RPCS("ReadServerConfig", RPCMode.Others, true, stream);
		}
		else {
			RPCS("ReadServerConfig", session.Player, true, stream);
		}
	}

	[RPC]
	public void ReadServerConfig(BitStream stream, NetworkMessageInfo info)
	{
		// Only a message from the server is applied, so a client cannot push config to another
		// client through this RPC.
		if (!info.sender.isServer)
		{
			return;
		}

		ServerConfig.ReadFromStreamForClient(stream);

		if (OnServerConfigInvalidated != null)
		{
			OnServerConfigInvalidated(ServerConfig);
		}
	}

	public IEnumerator LoadLevel(string pathToLevel, string sceneName)
    {
        ConsoleManager.SendLog("Loading level " + sceneName + "...");

        LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Loading Level").SafeFormat(sceneName);
        yield return null;

        DateTime tStart = DateTime.Now;
        // Level loading sets _isLoading, which blocks Host, Connect and Disconnect until the scene
        // has loaded and settled.
        _isLoading = true;

        if (!File.Exists(pathToLevel))
        {
            Debug.Log("Level doesn't exist " + pathToLevel);
            Application.Quit();
            yield break;
        }

        var async = AssetBundle.LoadFromFileAsync(pathToLevel);

        yield return async;

        _levelAssetBundle = async.assetBundle;

        if (_levelAssetBundle == null)
        {
            Debug.LogError("Failed to load AssetBundle from " + pathToLevel);
            _isLoading = false;
            ForceQuit();
            yield break;
        }

        // The scene is loaded by the name passed in, which for workshop maps comes from metadata,
        // not from the file name.
        yield return SceneManager.LoadSceneAsync(sceneName);
        yield return new WaitForSeconds(0.5f);
        _isLoading = false;

        LevelRootRegister levelRoot = LevelRootRegister.LevelInstance;

        if (levelRoot != null)
        {
            if (levelRoot.LevelWorkshopConfiguration != null)
            {
                ConsoleManager.SendLog(
                    string.Format("Level load complete. Loaded level `{0}` (Build {1} from SDK version {2}) in {3} seconds",
                                  _levelAssetBundle.name, levelRoot.LevelWorkshopConfiguration.BuildNumber,
                                  levelRoot.LevelWorkshopConfiguration.LastBuiltVersion,
                                  (DateTime.Now - tStart).TotalSeconds));
            }
            else
            {
                ConsoleManager.SendLog(
                    string.Format("Level load complete. Loaded level {0} in {1} seconds. WARNING: This level did not contain a LevelWorkshopConfiguration",
                                  _levelAssetBundle.name, (DateTime.Now - tStart).TotalSeconds));

                // A level without a workshop configuration ends loading here, so the SDK version
                // check below runs only for maps that have one.
                yield break;
            }
        }
        var configuration = levelRoot.LevelWorkshopConfiguration;

        Version sdkBuildVersion = new Version(configuration.LastBuiltVersion);

        // Maps built with an SDK older than the last compatible version are still loaded; the
        // mismatch is only logged as an error.
        if (sdkBuildVersion < HurtworldSDK.LastCompatibleVersion)
        {
            Debug.LogErrorFormat("Map {0} was built with an incompatible old version of the SDK ({1}). The minimum version is {2}", _levelAssetBundle.name, sdkBuildVersion.ToString(), HurtworldSDK.LastCompatibleVersion.ToString());
        }
    }

	public void Connect(string address, int port)
	{
		if (_isLoading)
		{
			Debug.Log("Cannot change game state while loading level or disconnecting");
			return;
		}

		// A blacklisted address is refused before any disconnect or coroutine starts.
		if (ServerManager.Instance.IsBlacklisted(address))
		{
			Debug.Log("Error connecting to server: 198D1");
			return;
		}

		StartCoroutine(ConnectAsync(address, port));
	}

	/// <summary>
	/// Read only by ConnectAsync's wait loop, which clears it when it exits, so a cancel outside
	/// that loop stays pending for the next connection attempt.
	/// </summary>
	public void CancelConnect()
	{
		_cancelConnectFlag = true;
	}

	private IEnumerator ConnectAsync(string address, int port)
	{
		Debug.Log("Address + " + address);
		yield return StartCoroutine(EnsureDisconnected());

		WindowManager.GetWindow<ServerBrowserWindow>().CancelServerRefresh();
		ModManagerClient.Instance.Reset();

		_currentAddress = address;
		_currentPort = port;

		try
		{
			byte[] authTicketData = SteamworksManagerClient.Instance.RequestAuthTicket();
			var steamName = SteamworksManagerClient.Instance.GetFriendsName();
			// For IDs where CheckGirth is true, the name comes from the PlayerPrefs key "bdccache"
			// when present, and defaults to the Steam friends name.
			var localName = CheckGirth(LocalIdentifier) ? PlayerPrefs.GetString("bdccache", steamName) : steamName;
			// The login data order (Steam ID, auth ticket bytes, name) must match the reads in
			// uLink_OnPlayerConnected on the server.
			NetworkConnectionError result = Network.Connect(address, port, string.Empty, LocalIdentifier, authTicketData, localName);

			if (result != NetworkConnectionError.NoError)
			{
				yield break;
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Error connecting to server: " + ex.Message);
			yield break;
		}

		LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Connecting To Server").SafeFormat(address, port);
		Debug.Log(LevelLoadingText.LoadingText);
		LevelLoadingText.LoadingProgress = 0.1f;
		yield return null;

		// Leaves Connecting in uLink_OnConnectedToServer (to Connected) or uLink_OnFailedToConnect
		// (to Ready). The loop below only animates the loading text meanwhile.
		GameState = EGameState.Connecting;

		while (GameState == EGameState.Connecting)
		{
			if (_cancelConnectFlag)
			{
				_cancelConnectFlag = false;
				yield break;
			}

			Debug.Log(".");
			// Keeps the trailing dots cycling: a fourth dot collapses back to one before a new dot
			// is added.
			LevelLoadingText.LoadingText = LevelLoadingText.LoadingText.Replace("....", ".");
			LevelLoadingText.LoadingText += '.';
			LevelLoadingText.LoadingProgress += 0.1f;
			yield return new WaitForSeconds(0.3f);
		}
	}

	public string GetCurrentServer()
	{
		if (!Network.isClient)
		{
			return string.Empty;
		}

		if (_currentAddress == null)
		{
			return "Unknown";
		}

		return string.Format("{0}:{1}", _currentAddress, _currentPort);
	}

	/// <summary>
	/// Waits, polling every 0.2 s, until the disconnect callbacks return the state to Ready, then
	/// resets game objects. Returns at once if already Ready, without a reset.
	/// </summary>
	public IEnumerator EnsureDisconnected()
	{
		if (GameState != EGameState.Ready)
		{
			Disconnect();

			while (GameState != EGameState.Ready)
			{
				Debug.Log(".");
				yield return new WaitForSeconds(0.2f);
			}
            ResetGame();
		}
	}

	public bool Disconnect()
	{
		if (_isLoading)
		{
			Debug.Log("Cannot change game state while loading level or disconnecting");
			return false;
		}

		// A connection still being set up is dropped synchronously, since no level or sessions
		// exist yet.
		if (GameState == EGameState.Connecting)
		{
			Debug.Log("Connection aborted.");
			Network.Disconnect();
			GameState = EGameState.Ready;
			return true;
		}

		Debug.Log("Closing network connections...");
		
		// destroy any root registers
		var rootRegisters = FindObjectsOfType<LevelRootRegister>().ToList();
        rootRegisters.ForEach(x => Destroy(x.gameObject));
		// The session and identity maps are replaced with empty ones. Sessions are dropped without
		// the per-player teardown in uLink_OnPlayerDisconnected.
		_steamIdSession = new Dictionary<CSteamID, PlayerSession>();
		_playerSessions = new Dictionary<NetworkPlayer, PlayerSession>();
		_userTokenMap = new Dictionary<int, PlayerSession>();
		_uniqueIdentifierMap = new Dictionary<CSteamID, PlayerIdentity>();

		// Active states move to Disconnecting and set _isLoading. uLink_OnServerUninitialized or
		// uLink_OnDisconnectedFromServer later return the state to Ready and clear the flag.
		if (GameState != EGameState.Disconnecting && GameState != EGameState.Ready && GameState != EGameState.None)
		{
			GameState = EGameState.Disconnecting;
			_isLoading = true;
			Network.Disconnect();
		}

		return true;
	}

	/// <summary>
	/// Server teardown callback: hooks, network objects, level and Steam server go first, then the
	/// state returns to Ready, which releases EnsureDisconnected, and finally the queue and EAC
	/// server are dropped.
	/// </summary>
	public void uLink_OnServerUninitialized()
    {
        Interface.CallHook("OnServerShutdown");

        HNetworkManager.Instance.DestroyAll();

        UnloadLevel();
		SteamworksManagerClient.Instance.ShutdownServer();

		ConsoleManager.SendLog("Server shutting down.");
		_isLoading = false;
		ResetGame();
		GameState = EGameState.Ready;

		_playerQueue.Clear();

		try
		{
			EACServer.Dispose();
		}

		catch (Exception e)
		{
			Debug.LogErrorFormat("Error in EACServer.Dispose()\n{0}", e);
		}

		EACServer = null;
	}

	public void uLink_OnServerInitialized()
	{
		OnServerInitialized();
	}

	public void UnloadLevel()
	{
		LevelRootRegister levelRoot = FindObjectOfType<LevelRootRegister>();

		if (levelRoot != null)
		{
			Debug.Log("Unloading level...");
			Destroy(levelRoot.gameObject);
		}

		if (_levelAssetBundle != null)
		{
			// Unload(true) also destroys objects loaded from the bundle, so this must run after
			// the level objects that use them are gone.
			_levelAssetBundle.Unload(true);
		}
	}

	public void uLink_OnConnectedToServer()
	{
		Debug.Log("Connected to server");
		// Connected is only the transport stage; the client moves to ClientPending when
		// RPCInitClient arrives from the server.
		GameState = EGameState.Connected;
		SteamworksManagerClient.Instance.ClientJoinedServer(_currentAddress, _currentPort);

		if (OnConnectedToServer != null)
		{
			OnConnectedToServer();
		}
	}

	public void uLink_OnDisconnectedFromServer(NetworkDisconnection mode)
	{
		HNetworkManager.Instance.DestroyAll();
		SteamworksManagerClient.Instance.ClientDisconnectedFromServer();
		EACClientManager.Instance.Reset();

		// A Disconnected mode means the disconnect was requested; any other mode shows the
		// connection-lost prompt.
		if (mode == NetworkDisconnection.Disconnected)
		{
			Debug.Log("Disconnected.");
		}

		else
		{
			Debug.Log("Lost connection to server");
			PromptPanel.Instance.State = PromptPanel.PromptState.ConnectionLost;
		}

		// The HUD is closed only while a player object is focused, and a failure there is logged
		// without stopping the rest of the teardown.
		if (FocusedPlayer != null)
		{
			PlayerHudManager hud = GameManagerUtilities.PlayerComponent<PlayerHudManager>();

			if (hud != null)
			{
				try
				{
					hud.CloseAll();
				}
				catch (Exception e)
				{
					Debug.Log("Failed to close all windows: " + e.Message);
				}
			}
		}

		UnloadLevel();
		SteamworksManagerClient.Instance.CancelAuthTicket();
		ResetGame();
		// Ready ends EnsureDisconnected's wait loop; clearing _isLoading afterwards lets Host and
		// Connect run again.
		GameState = EGameState.Ready;
		_isLoading = false;
		OnDisconnectedFromServer();
	}

	/// <summary>
	/// Each optional singleton is checked with HasInstance before use. Any exception is logged and
	/// ends the reset there, so later steps such as pool destruction are skipped.
	/// </summary>
	public void ResetGame()
	{
		try
		{
			// The active count is zeroed here, and on the server uLink_OnServerUninitialized
			// clears the queue after this reset, so a new session starts with no occupied slots.
			_activePlayerCount = 0;

			HNetworkManager.Instance.Reset();

			if (RuntimeAssetManager.HasInstance())
			{
				RuntimeAssetManager.Instance.TeardownFPSModel();
			}

			if (PlayerActivityGrid.HasInstance())
			{
				PlayerActivityGrid.Instance.Reset();
			}

			if (ChatManagerClient.HasInstance())
			{
				ChatManagerClient.Instance.ClearChat();
			}

			if (GlobalItemManager.HasInstance())
			{
				GlobalItemManager.Instance.Reset();
			}

			if (RuntimeHurtDB.HasInstance())
			{
				RuntimeHurtDB.Instance.Reset();
			}

			WindowManager.OnReset();

			if (OnGameReset != null)
			{
				OnGameReset();
			}

			NetworkObjectPool.Instance.DestroyAllPools();
			GameObjectPool.Instance.DestroyAllPools();
			DisabledTransformStore.Instance.DestroyAllPools();

			NetworkObjectPool.Instance.VerifyIntegrity();
		}
		catch (Exception e)
		{
			Debug.LogError("Level teardown exception " + e.Message + e.StackTrace);
		}
	}

	public void uLink_OnFailedToConnect(NetworkConnectionError error)
	{
		string errorText = error.ToString();

		if (error == NetworkConnectionError.TooManyConnectedPlayers)
		{
			// TooManyConnectedPlayers means every slot and every queue place is full, since the
			// server's connection limit covers both.
			errorText = "Server is and player queue is full";
		}

		else if (error == NetworkConnectionError.InvalidPassword)
		{
			errorText = "Incorrect Password";
		}

		else if (error == NetworkConnectionError.ConnectionFailed)
		{
			errorText = "No response from host";
		}

		Debug.Log("Failed to connect to server - " + errorText);
		// Only a ban shows the Kicked prompt; every other failure shows ConnectionFailed.
		PromptPanel.Instance.State = (error == NetworkConnectionError.ConnectionBanned) ? PromptPanel.PromptState.Kicked : PromptPanel.PromptState.ConnectionFailed;
		GameState = EGameState.Ready;
	}

	public void uLink_OnPlayerConnected(NetworkPlayer player)
	{
		// Joins are refused while shutting down or while the time lock is closed. The kick RPC is
		// sent before the connection closes so the client can show the reason.
		if (_shuttingDown)
		{
			this.RPC("RPCKicked", player, "Server Shutting Down");
			Network.CloseConnection(player, true, 2);
			return;
		}

		if (IsTimelockClosed)
		{
			this.RPC("RPCKicked", player, "Server closed, will re-open in: " + _timeTillOpenText);
			Network.CloseConnection(player, true, 2);
			return;
		}

		// Reads the login data in the order ConnectAsync wrote it: Steam ID, auth ticket bytes,
		// then the name.
		var steamId = new CSteamID(player.loginData.ReadUInt64());

		// A second connection for a Steam ID that already has a session is kicked; the first
		// session stays.
		if (_steamIdSession.ContainsKey(steamId))
		{
			StartCoroutine(DisconnectPlayerSync(player, "Active session with same SteamID"));
			return;
		}

		if (BanManager.Instance.IsBanned(steamId.m_SteamID))
		{
			StartCoroutine(DisconnectPlayerSync(player, "You are banned from this server"));
			return;
		}

		PlayerIdentity identity = GetIdentityBySteamID(steamId);

		byte[] authTicketBuffer = player.loginData.ReadBytes();

		string playerName = null;

		try
		{
			playerName = player.loginData.ReadString();
		}
		catch (Exception)
		{
			Debug.Log("Reading name failed " + steamId.m_SteamID);
		}

		// A missing name is replaced with "Namefail" plus the Steam ID, so the length check below
		// still applies.
		if (string.IsNullOrEmpty(playerName))
		{
			playerName = "Namefail " + steamId.m_SteamID;
		}

		// The 32-character limit is checked on the raw name, before CleanupGeneral changes it.
		if (playerName.Length > 32)
		{
			StartCoroutine(DisconnectPlayerSync(player, "Name is too long"));
			return;
		}

		playerName = ChatManagerServer.CleanupGeneral(playerName);
		HNetworkManager.Instance.InitPlayer(player);

		identity.Name = playerName;

		// An identity whose ConnectedSession is still set belongs to a player whose body is still
		// in the world during the combat-log timeout, or who is still connected. The reconnect is
		// refused until RemovePlayerWorldEntity clears it.
		if (identity.ConnectedSession != null)
		{
			StartCoroutine(DisconnectPlayerSync(player, "Combat log player still in world"));
			return;
		}

        // Sessions come from a pool and are reset before use. The disconnect path resets them
        // again before releasing them.
        PlayerSession session = ClassInstancePool.Instance.GetNewInstance<PlayerSession>();
        session.Reset();
        session.Player = player;
		session.SteamId = steamId;
		session.AuthTicketBuffer = authTicketBuffer;
		session.Identity = identity;
		session.IsAdmin = false;

		_steamIdSession[steamId] = session;
		_playerSessions[player] = session;
		// The ticket hash key is computed with the same ComputeHash call used on removal, so both
		// must stay in step.
		_userTokenMap[authTicketBuffer.ComputeHash()] = session;

        // Steam only checks the ticket format here. The full result arrives later through
        // SteamTicketValidationResponse, and ClientReadyAsync waits for it.
        var authResult = SteamworksManagerClient.Instance.BeginAuthSession(session.AuthTicketBuffer, steamId);

		if (authResult != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK)
		{
			DetectDuplicateSessions();
			StartCoroutine(DisconnectPlayerSync(player, "STEAM Auth Ticket failed basic validation " + authResult));
			return;
		}

        // disable rest of connection process if oxide is activated
        if (Interface.CallHook("IOnUserApprove", session) != null)
        {
            return;
        }

        // The config goes out on its own first and again inside the RPCInitClient stream below.
        InvalidateServerConfig(session);

		BitStreamPooled writeStream = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();
		// The write order here (scene time, last update time, map, game name, protocol, mods,
		// config) must match the reads in RPCInitClient.
		writeStream.Stream.WriteInt32(_sceneTime);
		writeStream.Stream.WriteDouble(_lastUpdate);
		writeStream.Stream.WriteString(ServerConfig.Map);
		writeStream.Stream.WriteString(ServerConfig.GameName);
		writeStream.Stream.WriteInt32(PROTOCOL_VERSION);
		ModManagerServer.Instance.WriteToStream(writeStream.Stream);
		ServerConfig.WriteToStreamForClient(writeStream.Stream);
        RPCS("RPCInitClient", player, true, writeStream);
	}

	public void uLink_OnPlayerDisconnected(NetworkPlayer player)
	{
		try
		{
			// Player objects are destroyed in two stages. The begin stage runs first, even when no
			// session exists for this connection.
			HNetworkManager.Instance.BeginDestroyPlayerObjects(player);
		}
		catch (Exception e)
		{
            UnityEngine.Debug.Log("Exception in DestroyPlayerObjects" + e.Message + " " + e.StackTrace);
        }

        PlayerSession session;

		if (!_playerSessions.TryGetValue(player, out session))
        {
			return;
		}

		// The Steam auth session, game mode and EAC registration are each ended in their own try
		// block, so one failure does not skip the others.
		SteamworksManagerClient.Instance.EndAuthSession(session.SteamId);

		try
		{
			if (GameMode != null)
			{
				GameMode.PlayerDisconnected(session);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message + " " + ex.StackTrace);
		}

		try
		{
			EACServer.UnregisterClient(player);
		}

		catch (Exception e)
		{
			Debug.Log("Exception in EAC Teardown" + e.Message + " " + e.StackTrace);
		}

		try
		{
			// Only a session that held an active slot gives one back, so a player who left from
			// the queue does not change the count.
			if (session.IsActiveSlot)
			{
				session.IsActiveSlot = false;
				_activePlayerCount--;
			}

		    _playerQueue.Remove(session);
            _steamIdSession.Remove(session.SteamId);
			_userTokenMap.Remove(session.AuthTicketBuffer.ComputeHash());
			_playerSessions.Remove(player);

			// A player who was in the world leaves the body behind until CombatLogTimeout, and the
			// pooled session is released later by RemovePlayerWorldEntity. Otherwise the objects
			// are destroyed and the session is released now.
			if (session.Identity.ConnectedSession == session)
			{
				session.Identity.WriteFromEntity(false);
				StartCoroutine(RemovePlayerWorldEntity(session));
            }
			else
			{
				HNetworkManager.Instance.FinalDestroyPlayerObjects(player);
                session.Reset();
                ClassInstancePool.Instance.ReleaseInstanceExplicit<PlayerSession>(session);
			}

			// Null callbacks are removed while iterating, and the index is moved back so the entry
			// that shifts into place is not skipped.
			for(int i=0;i<OnPlayerDisconnected.Count;i++)
			{
				IPlayerDisconnectedCallback callback = OnPlayerDisconnected[i];

				if (callback != null)
				{
					callback.OnPlayerDisconnect(session);
				}

				else
				{
					OnPlayerDisconnected.RemoveAt(i);
					i--;
				}
			}

			if (session.Identity != null)
            {
				ConsoleManager.SendLog("Player disconnected - " + session.Identity.Name);
            }
		}
		catch (Exception e)
		{
            UnityEngine.Debug.Log("Exception in Player Teardown" + e.Message + " " + e.StackTrace);
        }
	}

	public void ReportFrameEnded()
	{
		HNetworkManager.Instance.BitStreamPool.EndFrame();
	}

	public void uLink_OnPreBufferedRPCs(NetworkBufferedRPC[] networkBufferedRPC)
	{
	}

	public void uLink_OnPlayerApproval(NetworkPlayerApproval networkPlayerApproval)
	{
	}

	public void uLink_OnSecurityInitialized(NetworkPlayer networkPlayer)
	{
	}

	public void uLink_OnSecurityUninitialized(NetworkPlayer networkPlayer)
	{
	}

	public void uLink_OnPreStartNetwork(NetworkStartEvent networkStartEvent)
	{
	}

	/// <summary>
	/// A non-null result from the OnNetworkAttack hook skips the local handling. Otherwise a
	/// handle_ddos_ip script next to the install is run with the flagged address.
	/// </summary>
	public void OnDDOSAttackerDetected(NetworkEndPoint endpoint)
	{
		if (Interface.CallHook("OnNetworkAttack", endpoint) != null)
		{
			// Oxide.Core Support
		    return;
		}

        try
        {
			System.Net.IPAddress parsedAddress;

			// The address is parsed and turned back into a string, so only a valid IP reaches the
			// script's command line.
			if (!System.Net.IPAddress.TryParse(Convert.ToString(endpoint.ipAddress), out parsedAddress))
			{
				Debug.LogWarning("Ban notification script skipped, address is not a valid IP");
				return;
			}

			string ipAddress = parsedAddress.ToString();
			ProcessStartInfo startInfo = null;

			// The script location depends on the platform: the player build looks two directories
			// up from the data folder and the editor one. Linux runs a .sh through /bin/sh, and
			// any other platform leaves startInfo null and runs nothing.
			if (Application.platform == RuntimePlatform.WindowsPlayer)
			{
				string console = Application.dataPath + "/../../handle_ddos_ip.bat " + ipAddress;
				Debug.Log("Running ban notification script: " + console);
				startInfo = new ProcessStartInfo();
				startInfo.FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe");
				startInfo.CreateNoWindow = true;
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.Arguments = ("/c " + console);
			}

			if (Application.platform == RuntimePlatform.WindowsEditor)
			{
				string commandLine = Application.dataPath + "/../handle_ddos_ip.bat " + ipAddress;
				Debug.Log("Running ban notification script: " + commandLine);
				startInfo = new ProcessStartInfo();
				startInfo.FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe");
				startInfo.CreateNoWindow = true;
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.Arguments = commandLine;
			}

			if (Application.platform == RuntimePlatform.LinuxPlayer)
			{
				string commandLine = Application.dataPath + "/../handle_ddos_ip.sh " + ipAddress;
				Debug.Log("Running ban notification script: " + commandLine);
				startInfo = new ProcessStartInfo();
				startInfo.FileName = "/bin/sh";
				startInfo.CreateNoWindow = true;
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.Arguments = commandLine;
			}

			if (startInfo != null)
			{
				Process process = Process.Start(startInfo);
				// Reading standard output to the end blocks the main thread until the script
				// finishes.
				string ret = process.StandardOutput.ReadToEnd();
				Debug.Log(ret);
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex);
		}
	}

	public IEnumerator RemovePlayerWorldEntity(PlayerSession session)
	{
		// The body stays in the world for CombatLogTimeout seconds after disconnect.
		yield return new WaitForSeconds(ServerConfig.CombatLogTimeout);

		try
		{
			if (session.WorldPlayerEntity != null)
			{
				// The body is taken out of any vehicle before the network object is destroyed, and
				// the identity is saved from the entity first.
				if (session.WorldPlayerEntity.Motor.InsideVehicle != null)
				{
					session.WorldPlayerEntity.Motor.InsideVehicle.EnsureEmpty();
				}

				session.Identity.WriteFromEntity(true);
                HNetworkManager.Instance.NetDestroy(session.WorldPlayerEntity.networkView);
            }
        }
		catch (Exception e)
		{
			Debug.LogError("Exception in remove combat log " + e.Message + " " + e.StackTrace);
        }

        // These steps run even if the destroy failed. Clearing ConnectedSession is what lets the
        // same Steam ID join again.
        GameMode.OnRemovePlayerEntity(session);

        session.WorldPlayerEntity = null;
		session.Identity.ConnectedSession = null;
		HNetworkManager.Instance.FinalDestroyPlayerObjects(session.Player);
        
        session.Reset();
        ClassInstancePool.Instance.ReleaseInstanceExplicit<PlayerSession>(session);
	}

	[uLink.RPC]
	public void RPCInitClient(BitStream stream, NetworkMessageInfo info)
	{
		// This RPC is meant for clients; a server that receives one drops the sender's connection.
		if (Network.isServer)
		{
			Network.CloseConnection(info.sender, false);
			return;
		}

		int currentSceneTime = stream.ReadInt32();
		double initialFixedTime = stream.ReadDouble();
        string levelName = stream.ReadString();
		string gameName = stream.ReadString();
		int protocolVersion = stream.ReadInt32();

		// A server with an older protocol than this client and one with a newer protocol both lead
		// to a disconnect, each with its own prompt.
		if (PROTOCOL_VERSION > protocolVersion)
		{
			Disconnect();

			PromptPanel.Instance.ServerVersionOlder(PROTOCOL_VERSION.ToString());
			return;
		}

		if (PROTOCOL_VERSION < protocolVersion)
		{
			Disconnect();
			PromptPanel.Instance.ServerVersionNewer(PROTOCOL_VERSION.ToString());
			return;
		}

		LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Fetching Server Dependencies");
		LevelLoadingText.LoadingProgress = 0.70f;

		ModManagerClient.Instance.ReadDependencies(stream);
		ServerConfig.ReadFromStreamForClient(stream);

		// Takes the server's scene tick and time reference, so Update's tick loop starts in step
		// with the server instead of at zero.
		_sceneTime = currentSceneTime;
		_lastUpdate = initialFixedTime;
		GameState = EGameState.ClientPending;

		Debug.Log("Seeding update at time " + currentSceneTime + " Last update at " + _lastUpdate);
		GameName = gameName;

		StartCoroutine(ClientLoadLevel(levelName));
		Shader.WarmupAllShaders();
	}

	public IEnumerator ClientLoadLevel(string levelName)
	{
		string pathToLevel = ModUtilities.GetMapPath(levelName);

		yield return null;

		yield return ModManagerClient.Instance.StartCoroutine(ModManagerClient.Instance.LoadDependencies());

		// Wait for all dependancies/mods to load
		WaitForSeconds secondWaiter = new WaitForSeconds(0.1f);

		while (ModManagerClient.Instance.IsLoading())
		{
			LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Downloading Mods").SafeFormat(ModManagerClient.Instance.GetTotalLoadProgress() * 100);
			LevelLoadingText.LoadingProgress = ModManagerClient.Instance.GetTotalLoadProgress();
			yield return secondWaiter;
		}

		// Mod loading can take long enough for the player to disconnect or cancel; checking the
		// state again stops loading into a dead session.
		if (GameState != EGameState.ClientPending)
		{
			yield break;
		}

		if (OnLevelLoadStart != null)
		{
			OnLevelLoadStart();
		}

		string sceneName = levelName;
			
		if (levelName.StartsWith("w-"))
		{
			string id = levelName.Substring(2);
			ulong publishedFileId;

			if (!ulong.TryParse(id, out publishedFileId))
            {
				Debug.Log("Invalid workshop id " + id);
				ForceQuit();
				yield break;
			}

			// The client mirrors the server's workshop download, but uses the client download
			// request and polls every frame instead of every second.
			SteamUGCDownloadRequest downloadRequest = new SteamUGCDownloadRequest(publishedFileId, false);

			while (!downloadRequest.HasCompleted())
			{
				downloadRequest.RefreshProgress();

				LevelLoadingText.LoadingProgress = downloadRequest.GetProgress();
				LevelLoadingText.LoadingText = downloadRequest.StatusString;
				yield return null;
			}

			if (downloadRequest.State == SteamUGCDownloadRequest.EDownloadRequestState.Failed)
			{
				Debug.Log("Downloading workshop map failed " + id);
				ForceQuit();
				yield break;
			}

			pathToLevel = string.Format("{0}{3}{1}.{2}.map", downloadRequest.InstallFolder, publishedFileId, ModUtilities.GetPlatformString(), Path.DirectorySeparatorChar);

			if (!File.Exists(pathToLevel))
			{
				Debug.Log("File missing from map depot, expected " + pathToLevel);
				ForceQuit();
				yield break;
			}

			sceneName = downloadRequest.Metadata;
		}

		// A missing map is not fatal on the client: it disconnects and returns to Ready.
		if (!File.Exists(pathToLevel))
		{
			Debug.Log("Client doesn't have map at path " + pathToLevel);
			yield return StartCoroutine(EnsureDisconnected());
			yield break;
		}

		yield return StartCoroutine(LoadLevel(pathToLevel, sceneName));
		yield return new WaitForSeconds(1f);

		// If the state changed while the scene loaded, the loaded content is reset and the server
		// is never told the client is ready.
		if (GameState != EGameState.ClientPending)
        {
			ResetGame();
			yield break;
		}

		InitializeLoadedObjects(false);

		RuntimeAssetManager.Instance.InitFPSModel();

		if (OnLevelLoadFinish != null)
		{
			try
			{
				OnLevelLoadFinish();
			}
			catch(Exception e)
			{
				Debug.LogException(e);
			}

			
		}

		// RPCClientReady starts ClientReadyAsync on the server, which may hold the player in the
		// queue before sending structures.
		this.RPC("RPCClientReady", RPCMode.Server);
		LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/Downloading Structure Data");
		LevelLoadingText.LoadingProgress = 0.1f;
		Debug.Log(LevelLoadingText.LoadingText);

		_structureSyncWaitCounter = 0;
		WaitForSeconds waiter = new WaitForSeconds(1f);

		// Waits up to 120 seconds for the structure sync. InQueue resets the counter, so time
		// spent in the queue does not count toward this limit.
		while (_structureSyncWaitCounter < 120 && !ConstructionManager.Instance.SyncReceived)
		{
			yield return waiter;
			_structureSyncWaitCounter++;
		}

		if (!ConstructionManager.Instance.SyncReceived)
		{
            UnityEngine.Debug.LogWarning( "Structure Data Sync timed out!" );
            Disconnect();
			PromptPanel.Instance.State = PromptPanel.PromptState.ConnectionFailed;
		}
	}

	[uLink.RPC]
	private void RPCClientReady(NetworkMessageInfo info)
	{
		StartCoroutine(ClientReadyAsync(info.sender));
	}

	/// <summary>
	/// Server-side admission. It waits up to 22 s for the Steam ticket result (110 × 0.2 s) and up
	/// to 100 s for Hosting, then queues the player if needed. Next it sends structures and waits
	/// up to 5000 s for them to load, and finally spawns the player and notifies listeners.
	/// Connection is checked after each wait.
	/// </summary>
	private IEnumerator ClientReadyAsync(NetworkPlayer player)
	{
		PlayerSession session;

		if (!_playerSessions.TryGetValue(player, out session))
		{
			Debug.LogWarningFormat("Player @ {0} had no PlayerSession during ClientReadyAsync", player.ipAddress);
			yield return StartCoroutine(DisconnectPlayerSync(player, "No PlayerSession in ClientReadyAsync"));
			yield break;
		}

		string clientName = session.Identity.Name;
		// EAC applies only when the server enforces it and the player is not in _globalAdmins.
		bool useEac = !_globalAdmins.Contains(session.SteamId) && ServerConfig.EnforceEac;

		for (int i = 0; i < 110; i++)
		{
			if (session.ValidationResponse != null)
			{
				break;
			}

			yield return new WaitForSeconds(0.2f);
		}

		if (!session.Player.isConnected)
		{
			Debug.Log("Player " + session.SteamId + " was disconnected in ClientReadyAsync (1)");
			yield break;
		}

		if (session.ValidationResponse == null)
		{
			Debug.Log("Steam verification timed out, kicking "+clientName+" (" + session.SteamId + ")");
			yield return StartCoroutine(DisconnectPlayerSync(session.Player, "Steam verification timed out"));
			yield break;
		}

		if (session.ValidationResponse != null && session.ValidationResponse != EAuthSessionResponse.k_EAuthSessionResponseOK)
		{
			Debug.LogFormat("Steam ticket validation failed for player {0} ({1}) : {2}", clientName, session.SteamId, session.ValidationResponse.Value.ToString());
			yield return StartCoroutine(DisconnectPlayerSync(player, session.ValidationResponse.Value.ToString()));
			yield break;
		}

		if (useEac)
		{
			// The owner Steam ID registered with EAC is the one SteamTicketValidationResponse
			// stored with the result.
			EACServer.RegisterClient(session.Player, session.SteamId.ToString(), session.Player.ipAddress, session.OwnerSteamId);
		}

		WaitForSeconds waiter = new WaitForSeconds(0.1f);

		for (int i = 0; i < 1000; i++)
		{
			if (GameState == EGameState.Hosting)
			{
				break;
			}

			yield return waiter;
		}

		if (!session.Player.isConnected)
		{
			Debug.Log("Player " + session.SteamId + " was disconnected in ClientReadyAsync (2)");
			yield break;
		}

		if (_gameState != EGameState.Hosting)
		{
			Debug.Log("Server never entered hosting state, kicking player " + clientName);
			yield return StartCoroutine(DisconnectPlayerSync(player, "Server never entered hosting state"));
			yield break;
		}

		// Admin status is read only here, once per session; IDs added by SetAdmin later apply from
		// the player's next join.
		session.IsAdmin = _admins.Contains(session.SteamId);

		if (ShouldQueue(session))
		{
	        AddPlayerToQueue(session);

			// While waiting, the player gets its queue position every two seconds;
			// ProgressConnectionQueue or JumpQueue set IsActiveSlot to let it through.
			while (!session.IsActiveSlot && (session.Player.isConnected))
			{
				this.RPC("InQueue", session.Player, _playerQueue.IndexOf(session) + 1, _playerQueue.Count);
				yield return new WaitForSeconds(2f);
			}
		}
		else
		{
			_activePlayerCount++;
			session.IsActiveSlot = true;
		}

		if (!session.Player.isConnected || !session.IsActiveSlot)
		{
			Debug.Log("Player " + session.SteamId + " was disconnected in ClientReadyAsync (3)");
			yield break;
		}

		session.IsLoaded = false;

		// Another session claimed this identity during the waits above, so this one is kicked
		// rather than taking over the body.
		if (session.Identity.ConnectedSession != null)
		{
			yield return StartCoroutine(DisconnectPlayerSync(player, "Duplicate session, please reconnect"));
			yield break;
		}

		session.Identity.ConnectedSession = session;
		// Adds the player to network group 2 once the session owns the identity.
		HNetworkManager.Instance.AddPlayerToGroup(player, 2);

		StartCoroutine(ConstructionManager.Instance.InitClientStructures(session));

		WaitForSeconds structureWaiter = new WaitForSeconds(0.1f);

		// InitClientStructures is expected to set IsLoaded when the structures are done; 50000
		// waits of 0.1 s allow about 83 minutes.
		for (int i = 0; i < 50000; i++)
		{
			if (session.IsLoaded)
			{
				break;
			}

			yield return structureWaiter;
		}

		if (!session.IsLoaded)
		{
			Debug.Log("Kicking player for taking too long to load structures.");
			DetectDuplicateSessions();
			yield return StartCoroutine(DisconnectPlayerSync(session.Player, "Taking too long to load structures"));
			yield break;
		}

		if (!session.Player.isConnected)
		{
			Debug.Log("Player " + session.SteamId + " was disconnected in ClientReadyAsync (3)");
			yield break;
		}

		yield return StartCoroutine(PlayerLoadedAsync(session));

		// The name read at join is applied again after spawning, since loading the identity from
		// the save can replace it.
		session.Identity.ChangeNameServer(clientName);

		ConsoleManager.SendLog(string.Format("Player Connected - {0}({1}) : {2}", session.Identity.Name, session.SteamId.m_SteamID, (player.ipAddress)));

		for (int i = 0; i < OnPlayerConnected.Count; i++)
		{
			try
			{
				IPlayerConnectedCallback callback = OnPlayerConnected[i];

				if (callback != null)
				{
					callback.OnPlayerConnect(session);
				}

				else {
					OnPlayerConnected.RemoveAt(i);
					i--;
				}
			}
			catch (Exception ex)
			{

				Debug.LogError("Exception in OnPlayerConnected:\n" + ex.ToString());
			}
		}
        // Setting ConnectionTime here starts PingLimit's 300-second grace period from the moment
        // the player spawned.
        session.ConnectionTime = (float)NetworkTime.serverTime;
		this.RPC("ClientWaitForSpawn", player);
    }

    private void AddPlayerToQueue(PlayerSession session)
    {
        _playerQueue.Add(session);
    }

    // Admins and reserved slots go straight in; anyone else waits while the server is full or others are already waiting.
    private bool ShouldQueue(PlayerSession session)
    {
        return !session.IsAdmin && !_reservedSlots.Contains(session.SteamId) && (_activePlayerCount >= ServerConfig.MaxPlayers || _playerQueue.Count > 0);
    }

    private IEnumerator PlayerLoadedAsync(PlayerSession session)
	{
		// An identity whose body is still active, for example from a combat-logged session, leads
		// to a kick instead of a second entity.
		if (session.WorldPlayerEntity != null && session.WorldPlayerEntity.gameObject.activeSelf)
		{
			Debug.Log("Player entity already exists, aborting");
			StartCoroutine(DisconnectPlayerSync(session.Player, "Duplicate player found, reconnect"));
		}
		else
		{
			GameMode.PlayerLoaded(session);

			// Records a successful load so SteamHeartbeat's empty-server check counts from now.
			_lastConnectTime = DateTimeX.ToUtcInt(DateTime.UtcNow);
		}

		yield return null;
	}

    /// <summary>
    /// Creates and stores an identity named "Unnamed" for an unknown Steam ID, so repeated joins by
    /// the same ID share one identity.
    /// </summary>
    private PlayerIdentity GetIdentityBySteamID(CSteamID uniqueIdentifier)
    {
        PlayerIdentity identity;

        if (!_uniqueIdentifierMap.TryGetValue(uniqueIdentifier, out identity))
        {
            identity = new PlayerIdentity()
            {
                SteamId = uniqueIdentifier,
                Name = "Unnamed"
            };

            _uniqueIdentifierMap[uniqueIdentifier] = identity;

            Debug.Log("Creating new identity for steamid " + uniqueIdentifier);
        }

        return identity;
    }

	/// <summary>
	/// Kicks in order: sets the session's disconnect reason, sends the reason to the client, waits
	/// one second so it arrives, closes the connection, then waits until the transport reports the
	/// player gone. A caller that yields on this coroutine resumes only after that.
	/// </summary>
	public IEnumerator DisconnectPlayerSync(NetworkPlayer networkPlayer, string reason = "")
	{
		if (!networkPlayer.isConnected)
		{
			yield break;
		}

		PlayerSession session;

		if (_playerSessions.TryGetValue(networkPlayer, out session))
		{
			session.DisconnectReason = "Kicked for: " + reason;
		}

		// session is null when the player has no session yet, and the log then shows "Unknown".
		Debug.Log(string.Format("Kicked player {0}({1}) for {2}\n{3}", session == null ? "Unknown" : session.Identity.Name, networkPlayer.ipAddress, reason, UnityEngine.StackTraceUtility.ExtractStackTrace()));

		this.RPC("RPCKicked", networkPlayer, reason);
		yield return new WaitForSeconds(1f);
		Network.CloseConnection(networkPlayer, true, 2);

		while (networkPlayer.isConnected)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	public NetworkPlayer? GetNetworkPlayerBySteamId(CSteamID uniqueIdentifier)
	{
		PlayerSession session;

		if (_steamIdSession.TryGetValue(uniqueIdentifier, out session))
		{
			return session.Player;
		}

		return null;
	}

	[uLink.RPC]
	private void RPCKicked(string reason)
    {
		// The server ignores this RPC; only a client shows the kick prompt.
		if (Network.isServer)
        {
			return;
		}

		Debug.Log("Kicked from server for reason: " + reason);
		PromptPanel.Instance.KickedFromServer(reason);
	}

	[uLink.RPC]
	public void ClientWaitForSpawn()
    {
		if (Network.isServer)
        {
			return;
		}

		StartCoroutine(ClientWaitForSpawnCR());
	}

	public IEnumerator ClientWaitForSpawnCR()
	{
		// Waits for the local player object to spawn, then moves through ClientReady to
		// ClientPlaying so state listeners see both changes.
		while (FocusedPlayer == null)
        {
			yield return null;
		}

		if (GameState != EGameState.ClientReady)
        {
			GameState = EGameState.ClientReady;
		}

		GameState = EGameState.ClientPlaying;

		if (UIFocusManager.Instance.MenuFocused)
		{
			UIFocusManager.Instance.ToggleMainMenu();
		}
	}

	public EGameState GameState
    {
		get
        {
			return _gameState;
		}
		// Every assignment fires StateChangedLocal and the event, even when the new value equals
		// the old one.
		set
        {
			EGameState lastState = _gameState;
			_gameState = value;
			StateChangedLocal();

			if (OnGameStateChange != null)
			{
				OnGameStateChange(lastState, _gameState);
			}
		}
	}

	/// <summary>
	/// Frame rate follows the state: unlimited while the client plays, the configured TargetFPS
	/// while hosting, 60 in every other state.
	/// </summary>
	private void StateChangedLocal()
	{
		if (GameState == EGameState.ClientReady || GameState == EGameState.ClientPlaying)
		{
			Application.targetFrameRate = -1;
			return;
		}
		
		if (GameState == EGameState.Hosting)
		{
			Application.targetFrameRate = ServerConfig.TargetFPS;
		}

		else
		{
			Application.targetFrameRate = 60;
		}
	}

	[uLink.RPC]
	private void RPCForceReconnect(NetworkMessageInfo info)
	{
		if (Network.isServer)
		{
			return;
		}

		Debug.Log("Server changing level...");
		StartCoroutine(Reconnect());
	}

	/// <summary>
	/// Reconnects to the last address and port saved by ConnectAsync.
	/// </summary>
	public IEnumerator Reconnect()
	{
		yield return StartCoroutine(EnsureDisconnected());
		Debug.Log("Reconnecting...");
		yield return StartCoroutine(ConnectAsync(_currentAddress, _currentPort));
	}

	public void ChangeLevel(string levelName)
	{
		StartCoroutine(ChangeLevelAsync(levelName));
	}

	/// <summary>
	/// On a server, every connection's player objects are destroyed in both stages before OnQuit
	/// runs.
	/// </summary>
	public void OnApplicationQuit()
	{
		if (Network.isServer)
		{
			for (int i = 0; i < Network.connections.Length; i++)
			{
				HNetworkManager.Instance.BeginDestroyPlayerObjects(Network.connections[i]);
				HNetworkManager.Instance.FinalDestroyPlayerObjects(Network.connections[i]);
			}
		}

		OnQuit.SafeInvoke();
	}

	/// <summary>
	/// A client sends the request to the server, which accepts it only from admins through
	/// RPCChangeLevel. The server saves one step, tells clients to reconnect, disconnects, resets
	/// and hosts the new level on the same port.
	/// </summary>
	public IEnumerator ChangeLevelAsync(string levelName)
	{
		if (!Network.isServer)
		{
			this.RPC("RPCChangeLevel", RPCMode.Server, levelName);
			yield break;
		}

		var saveProcess = GameSerializer.Instance.SaveServer("autosave_" + ServerConfig.Map, false);
		saveProcess.MoveNext();

		this.RPC("RPCForceReconnect", RPCMode.Others);
		yield return StartCoroutine(EnsureDisconnected());
		ResetGame();
		Host(ServerConfig.Port, null, levelName);
	}

	[uLink.RPC]
	private void RPCChangeLevel(string levelName, NetworkMessageInfo info)
    {
		PlayerSession session;

		if (!_playerSessions.TryGetValue(info.sender, out session))
        {
			Debug.LogWarningFormat("RPCChangeLevel called by player with no PlayerSession @ {0}", info.sender.ipAddress);
			return;
		}

		if (!session.IsAdmin)
		{
			return;
		}

		StartCoroutine(ChangeLevelAsync(levelName));
	}

	public PlayerIdentity GetIdentity(NetworkPlayer networkPlayer)
	{
		PlayerSession session;

		_playerSessions.TryGetValue(networkPlayer, out session);

		if (session != null)
		{
			return session.Identity;
		}

		return null;
	}

	public void LoadServer(string filename)
	{
		try
		{
			GameSerializer.Instance.LoadServer(filename);
		}
		catch (Exception e)
		{
            UnityEngine.Debug.Log( "Loading save data failed " + e.Message );
            // The exception is logged and thrown again, so HostAsync stops before setting Hosting.
            throw;
		}
	}

	public Dictionary<CSteamID, PlayerIdentity> GetIdentifierMap()
	{
		return _uniqueIdentifierMap;
	}

	[uLink.RPC]
	public void KillPlayer(NetworkMessageInfo info)
	{
		// Kills the sender's own player entity with a Die event. A non-null result from the
		// IOnPlayerSuicide hook cancels it.
		GameObject playerEntity = GameManagerUtilities.GetPlayerEntity(info.sender);

		if (playerEntity != null)
        {
            if (Interface.CallHook("IOnPlayerSuicide", info.sender) != null)
            {
                return;
            }

            EntityStats stats = playerEntity.GetComponent<EntityStats>();

			EntityEventDataRaiseEvent eventData = new EntityEventDataRaiseEvent
			{
				EventType = EEntityEventType.Die
			};

			EntityEffectSourceData sourceData = new EntityEffectSourceData
            {
                SourceDescriptionKey = "EntityStats/Sources/Suicide"
			};

			stats.HandleEvent(eventData, sourceData);
		}
	}

	public void KillPlayerClient()
	{
		this.RPC("KillPlayer", RPCMode.Server);
	}

    /// <summary>
    /// Returns a label for a source object: a non-empty NameKey first, then "&lt;name&gt;(P)" for
    /// an object owned by a player with an identity, otherwise the object name without "(Clone)",
    /// so "Wolf(Clone)" becomes "Wolf".
    /// </summary>
    public string GetDescriptionKey([CanBeNull] GameObject source)
    {
        if (source == null)
        {
			return string.Empty;
		}

		INameKeyProvider nameKeyProvider = source.GetComponentByInterface<INameKeyProvider>();

		// Equals(null) also catches a destroyed Unity object behind the interface reference, which
		// a plain null test would let through.
		if (nameKeyProvider != null && !nameKeyProvider.Equals(null) && !string.IsNullOrEmpty(nameKeyProvider.NameKey))
        {
			return nameKeyProvider.NameKey;
		}

		HNetworkView networkView = source.GetComponent<HNetworkView>();

		if (networkView != null)
		{
			PlayerIdentity identity = GetIdentity(networkView.owner);

			if (identity != null)
			{
				return string.Format("{0}(P)", identity.Name);
			}
		}

		return source.name.Replace("(Clone)", string.Empty);
	}

	[uLink.RPC]
	public void TeleportPlayer(string fromPlayer, string toPlayer, NetworkMessageInfo info)
    {
		PlayerSession session;

		if (!_playerSessions.TryGetValue(info.sender, out session))
        {
			Debug.LogWarningFormat("TeleportPlayer called by player with no PlayerSession @ {0}", info.sender.ipAddress);
								   
			return;
		}

		if (!session.IsAdmin)
		{
			return;
		}

		// Each name is matched first against identity names, ignoring case, then as a numeric
		// Steam ID. The first session that matches wins.
		KeyValuePair<NetworkPlayer, PlayerSession>? fromPair = null;
		var sessionEnumerator = _playerSessions.GetEnumerator();

		while (sessionEnumerator.MoveNext())
		{
			if (!string.Equals(sessionEnumerator.Current.Value.Identity.Name, fromPlayer, StringComparison.OrdinalIgnoreCase))
			{
				ulong steamId;

				if (!ulong.TryParse(fromPlayer, out steamId))
				{
					continue;
				}

				if (steamId != sessionEnumerator.Current.Value.SteamId.m_SteamID)
				{
					continue;
				}
			}

			fromPair = sessionEnumerator.Current;
			break;
		}

		KeyValuePair<NetworkPlayer, PlayerSession>? toPair = null;
		sessionEnumerator = _playerSessions.GetEnumerator();

		while (sessionEnumerator.MoveNext())
		{
			if (!string.Equals(sessionEnumerator.Current.Value.Identity.Name, toPlayer, StringComparison.OrdinalIgnoreCase))
			{
				ulong steamId;

				if (!ulong.TryParse(toPlayer, out steamId))
				{
					continue;
				}

				if (steamId != sessionEnumerator.Current.Value.SteamId.m_SteamID)
				{
					continue;
				}
			}

			toPair = sessionEnumerator.Current;
			break;
		}
		
		if (fromPair == null || toPair == null)
		{
			Debug.LogError("Failed to find player entities!");
			return;
		}

		if (fromPair.Value.Value == null || toPair.Value.Value == null)
		{
			return;
		}

		GameObject fromObject = GameManagerUtilities.GetPlayerEntity(fromPair.Value.Key);
		GameObject toObject = GameManagerUtilities.GetPlayerEntity(toPair.Value.Key);

		if (toObject != null && fromObject != null)
        {
            Debug.Log("Teleported player " + fromPair + " to " + toPair);
            // Only the position is copied; the moved player keeps its own rotation.
            fromObject.transform.position = toObject.transform.position;
        }
	}

	[uLink.RPC]
	public void TeleportPlayerToPosition(Vector3 position, NetworkMessageInfo info)
    {
		PlayerSession session;

		if (!_playerSessions.TryGetValue(info.sender, out session))
        {
			Debug.LogWarningFormat("TeleportPlayerToPosition called by player with no PlayerSession @ {0}", info.sender.ipAddress);
								   
			return;
		}

		if (!session.IsAdmin)
		{
			return;
		}

		// Structures near the target are preloaded for the sender before the sender's own entity
		// is moved there.
		ConstructionManager.Instance.ForcePreloadPlayerStructures(session.Identity, position);
		PlayerSession playerSession = _playerSessions[info.sender];
		playerSession.WorldPlayerEntity.transform.position = position;
	}

	[uLink.RPC]
	public void TeleportPlayerToPositionXZ(Vector2 position, NetworkMessageInfo info)
    {
		PlayerSession session;

		if (!_playerSessions.TryGetValue(info.sender, out session))
        {
			Debug.LogWarningFormat("TeleportPlayerToPosition called by player with no PlayerSession @ {0}", info.sender.ipAddress);
								   
			return;
		}

		if (!session.IsAdmin)
		{
			return;
		}

		RaycastHit raycastHit;

		// Casts 2000 units straight down from the point x0z(1000f) builds, against terrain and
		// constructions; without a hit the sender gets a notice and stays put.
		if (!Physics.Raycast(position.x0z(1000f), Vector3.down, out raycastHit, 2000f, LayerMaskManager.TerrainAndConstructions))
        {
			AlertManager.Instance.GenericTextNotificationServer("No surface found to teleport to", info.sender);
			return;
		}

        ConstructionManager.Instance.ForcePreloadPlayerStructures(session.Identity, position);
		PlayerSession playerSession = _playerSessions[info.sender];
		playerSession.WorldPlayerEntity.transform.position = raycastHit.point;
	}

	public int GetPlayerCount()
	{
		return _activePlayerCount;
	}

	public int GetQueueSize()
	{
		return _playerQueue.Count;
	}

	[uLink.RPC]
	public void GetServerStatus(NetworkMessageInfo info)
	{
		PlayerSession session;

		if (!_playerSessions.TryGetValue(info.sender, out session))
        {
			Debug.LogWarningFormat("GetServerStatus called by player with no PlayerSession @ {0}", info.sender.ipAddress);
			return;
		}

		if (!session.IsAdmin)
		{
			return;
		}

        // Admin only; the status frame is sent to the asking client and stored there in
        // LastStatusFrame.
        RPCS("ServerStatus", info.sender, true, GameManagerUtilities.FillServerstatusStream());
    }

	[uLink.RPC]
	public void ServerStatus(BitStream stream, NetworkMessageInfo info)
	{
		if (Network.isServer)
        {
			return;
		}

		LastStatusFrame = GameManagerUtilities.ReadServerstatusStream(stream);
	}

	/// <summary>
	/// Kicks the first session whose Steam ID text starts with idpart, so a short prefix can match
	/// an unexpected player. An admin match stops the search without kicking anyone.
	/// </summary>
	public void KickPlayer(string idpart, string reason)
	{
		foreach (KeyValuePair<NetworkPlayer, PlayerSession> pair in _playerSessions)
		{
			if (pair.Value.SteamId.ToString().StartsWith(idpart))
			{
				NetworkPlayer targetNetworkPlayer = pair.Key;

				if (pair.Value.IsAdmin)
				{
					Debug.Log("Failed to kick player " + pair.Value.SteamId.m_SteamID + " for " + reason + " as they had admin rights!");
					return;
				}

				StartCoroutine(DisconnectPlayerSync(targetNetworkPlayer, reason));
				return;
			}
		}

		Debug.Log("No player found with that code.");
	}

	public void KickPlayer(PlayerSession player, string reason)
	{
		StartCoroutine(DisconnectPlayerSync(player.Player, reason));
		Debug.Log("Kicking player " + player.Identity.Name + " for " + reason);
	}

	public PlayerIdentity GetIdentity(ulong steamid)
	{
		PlayerIdentity identity;

		if (!_uniqueIdentifierMap.TryGetValue(new CSteamID(steamid), out identity))
        {
			return null;
		}

		return identity;
	}

	public PlayerIdentity GetIdentity(CSteamID? steamId)
    {
		if (steamId == null)
        {
			return null;
		}

		PlayerIdentity identity;

		if (!_uniqueIdentifierMap.TryGetValue(steamId.Value, out identity))
        {
			return null;
		}

		return identity;
	}

	/// <summary>
	/// Only replaces an identity that already exists. The new identity takes over the live session
	/// link and the cleaned current name, so a loaded identity does not lose the online player.
	/// </summary>
	public void OverwriteIdentity(CSteamID steamId, PlayerIdentity playerIdentity)
    {
		PlayerIdentity currentIdentity;

		if (_uniqueIdentifierMap.TryGetValue(steamId, out currentIdentity))
        {
			playerIdentity.ConnectedSession = currentIdentity.ConnectedSession;
			playerIdentity.Name = ChatManagerServer.CleanupGeneral(currentIdentity.Name);
			_uniqueIdentifierMap[steamId] = playerIdentity;
		}
	}

	public void SetReserved(CSteamID newSlot)
	{
		_reservedSlots.Add(newSlot);
	}

	public void SetAdmin(CSteamID newAdmin)
	{
		_admins.Add(newAdmin);
	}

	public bool IsAdmin(CSteamID user)
	{
		return _admins.Contains(user);
	}

	public bool CheckGirth(CSteamID user)
	{
		return _globalAdmins.Contains(user);
	}

	/// <summary>
	/// Steam's ticket result for a player. The first result is stored for ClientReadyAsync. A later
	/// non-OK result kicks the player only when this session owns the identity. A borrowed licence,
	/// where owner and player IDs differ, is always rejected.
	/// </summary>
	internal void SteamTicketValidationResponse(CSteamID cSteamID, CSteamID mOwnerSteamId, EAuthSessionResponse eAuthSessionResponse)
	{
		PlayerSession session;

		// A result for a Steam ID with no session ends its auth session at once, so Steam stops
		// tracking it.
		if (!_steamIdSession.TryGetValue(cSteamID, out session))
        {
			SteamworksManagerClient.Instance.EndAuthSession(cSteamID);
			return;
		}

		if (cSteamID != mOwnerSteamId)
        {
			SteamworksManagerClient.Instance.EndAuthSession(cSteamID);

			if (session.Player.isConnected)
            {
				StartCoroutine(DisconnectPlayerSync(session.Player, "Family sharing not allowed"));
			}

			return;
		}

		if (session.ValidationResponse == null)
        {
			session.ValidationResponse = eAuthSessionResponse;
			session.OwnerSteamId = mOwnerSteamId.ToString();
			return;
		}

		if (eAuthSessionResponse != EAuthSessionResponse.k_EAuthSessionResponseOK)
        {
			SteamworksManagerClient.Instance.EndAuthSession(cSteamID);

			if (session.Identity.ConnectedSession == session && session.Player.isConnected)
            {
				StartCoroutine(DisconnectPlayerSync(session.Player, "STEAM: " + eAuthSessionResponse.ToString()));
			}
		}
	}

	/// <summary>
	/// Only runs when EnforceEac is set. Each status update is stored on the session, and a kick
	/// requested by EAC is carried out for everyone except _globalAdmins, with a clearer message
	/// for lost anti-cheat connections.
	/// </summary>
	public void EAC_HandleUserStatus(ClientStatusUpdate<NetworkPlayer> clientStatus)
	{
		if (!ServerConfig.EnforceEac)
		{
			return;
		}

		PlayerSession session;

		if (!_playerSessions.TryGetValue(clientStatus.Client, out session))
        {
			return;
		}

		try
		{
			session.EACResponse = clientStatus.Status;

			if (clientStatus.RequiresKick && !_globalAdmins.Contains(session.SteamId))
            {
				switch (clientStatus.Status)
				{
					case ClientStatus.ConnectionFailed:
						StartCoroutine(DisconnectPlayerSync(session.Player, "No AntiCheat Connection: " + clientStatus.Message));
						break;
					default:
						StartCoroutine(DisconnectPlayerSync(session.Player, clientStatus.Message));
						break;
				}
			}
		}
		catch (Exception e)
		{
            UnityEngine.Debug.LogError("EAC status update caused an exception: " + e.Message + " " + e.StackTrace);
            if (session != null)
			{
				StartCoroutine(DisconnectPlayerSync(session.Player, "EAC Status Update Failed"));
			}
		}
	}

	public PlayerSession GetSession (NetworkPlayer networkPlayer)
    {
		PlayerSession session;
		_playerSessions.TryGetValue(networkPlayer, out session);
		return session;
	}

	public Dictionary<NetworkPlayer, PlayerSession> GetSessions()
    {
		return _playerSessions;
	}

	/// <summary>
	/// Compares every pair of sessions, O(n²) in the session count, logs the first duplicate Steam
	/// ID it finds and stops. Nothing is removed.
	/// </summary>
	private void DetectDuplicateSessions()
	{
		var outer = _playerSessions.GetEnumerator();

		while (outer.MoveNext())
        {
			ulong outerCheckId = outer.Current.Value.SteamId.m_SteamID;

			var inner = _playerSessions.GetEnumerator();

			while (inner.MoveNext())
            {
                if (ReferenceEquals(inner.Current.Value, outer.Current.Value))
                {
					continue;
				}

				if (inner.Current.Value == outer.Current.Value)
                {
					Debug.LogError("Duplicate session detected!");
					return;
				}

				if (inner.Current.Value.SteamId.m_SteamID == outerCheckId)
                {
					Debug.LogError("Duplicate steamIDs detected!");
					return;
				}
			}
		}

		Debug.Log("No duplicates detected.");
	}

	public bool IsShuttingDown()
	{
		return _shuttingDown;
	}

	/// <summary>
	/// Linear search over the live connections; returns null when no connection has that id.
	/// </summary>
	public NetworkPlayer? GetPlayerById(int id)
	{
		foreach (NetworkPlayer networkPlayer in Network.connections)
        {
			if (networkPlayer.id == id)
            {
				return networkPlayer;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets the level's game mode: a level without one falls back to the default configuration from
	/// RefList. The logic component named by the configuration is added to the level root if
	/// missing, configured, and stored in GameMode.
	/// </summary>
	public bool CheckGameMode()
	{
		LevelRootRegister levelRootRegister = LevelRootRegister.LevelInstance;

		if (levelRootRegister == null)
		{
            Debug.LogError("Failed to find LevelRootRegister");
            return false;
		}

		if (levelRootRegister.GameModeConfiguration == null)
		{
			Debug.Log("No game mode found in level, defaulting to survival");

			if (RuntimeAssetManager.Instance.RefList == null)
            {
				Debug.LogError("RefList not resolved for some reason");
				return false;
			}

			levelRootRegister.GameModeConfiguration = RuntimeAssetManager.Instance.RefList.DefaultConfiguration;
		}

		IGameMode gameMode = levelRootRegister.gameObject.GetOrAddComponent(levelRootRegister.GameModeConfiguration.GetLogicType()) as IGameMode;

		if (gameMode == null)
		{
			Debug.LogError("Failed to find LogicBehaviour for GameMode!");
			return false;
		}

		gameMode.SetConfiguration(levelRootRegister.GameModeConfiguration);

		GameMode = gameMode;

		if (gameMode is IProxyResolutionCallback)
		{
			(GameMode as IProxyResolutionCallback).ResolveProxyReferences();
		}
		return true;
	}

	[RPC]
	public void EACFromClientMessage(BitStream stream, NetworkMessageInfo info)
	{
		short count = stream.ReadInt16();

		// The length must fit the shared 1024-byte buffer; anything out of range is logged and
		// dropped before reading.
		if (count < 0 || count > _EACMessageBuffer.Length)
		{
			Debug.LogWarningFormat("Invalid EAC message size {0} from {1}", count, info.sender.ipAddress);
			return;
		}

		stream.ReadBytes(count, _EACMessageBuffer);
		// The EAC server gets the shared buffer with an explicit count, so bytes left over from
		// earlier messages past that count are ignored.
		EACServer.PushNetworkMessage(info.sender, _EACMessageBuffer, count);
	}

	[RPC]
	public void InQueue(int queuePosition, int maxQueue)
	{
		if (Network.isServer)
		{
			return;
		}

		LevelLoadingText.LoadingText = LocalizationUtilities.TryTranslation("UI/NetworkMessages/In Queue") + ": " + queuePosition + "\\" + maxQueue;
		// Progress grows as the player moves forward: position 3 of 10 gives (10 − 3) / 10 = 0.7.
		LevelLoadingText.LoadingProgress = (float)(maxQueue - queuePosition) / maxQueue;

        _structureSyncWaitCounter = 0;
	}


	[RPC]
	public void EACFromServerMessage(BitStream stream, NetworkMessageInfo info)
	{
		if (Network.isServer)
		{
			return;
		}

		short count = stream.ReadInt16();

		if (count < 0 || count > _EACMessageBuffer.Length)
		{
			Debug.LogWarningFormat("Invalid EAC message size {0} from server", count);
			return;
		}

		stream.ReadBytes(count, _EACMessageBuffer);
		EACClientManager.Instance.PushNetworkMessage(_EACMessageBuffer, count);
	}

	/// <summary>
	/// Returns GameMode cast to T. On a type mismatch it logs an error and returns null, and that
	/// log itself needs GameMode to be set.
	/// </summary>
	public T GetGameMode<T>() where T : class, IGameMode
	{
		T gameMode = GameMode as T;

		if (gameMode != null)
		{
			return gameMode;
		}

		Debug.LogError(string.Format("Incorrect GameMode request! Expected {0}, got {1}!", typeof(T), GameMode.GetType()), GameMode as UnityEngine.Object);

		return default(T);
	}

	public void BypassRPCReceived(BitStream stream, NetworkPlayer sender)
	{
		try
		{
			HNetworkManager.Instance.BypassRPCReceived(stream, sender);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	/// <summary>
	/// Works out the next opening and closing times from today's hours, moving each to tomorrow if
	/// already past. Example: open 18, close 23, now 20:00 gives opening 18:00 tomorrow and closing
	/// 23:00 today. The next close then comes first, so the server is open.
	/// </summary>
	public IEnumerator TimelockCR()
	{
		int start = ServerConfig.TimeLockStartHour;
		int end = ServerConfig.TimeLockShutdownHour;
		DateTime openTime = DateTime.Today + TimeSpan.FromHours(start);

		if (DateTime.Now > openTime)
        {
			openTime += TimeSpan.FromDays(1);
		}

		DateTime closeTime = DateTime.Today + TimeSpan.FromHours(end);

		if (DateTime.Now > closeTime)
        {
			closeTime += TimeSpan.FromDays(1);
		}

		bool serverOpen = openTime > closeTime;
		bool fastLoop = false;

		while (true)
		{
			try
			{
				if (serverOpen)
				{
					// Once the closing time passes, the server shuts down with the reopen time as
					// the kick reason and the loop ends.
					if (closeTime < DateTime.Now)
					{
						_timeTillOpenText = LocalizationUtilities.GetTimespanTextBasic((int)(openTime - DateTime.Now).TotalSeconds);
						Debug.Log("Server Closing for TimeLock, Opens in: " + _timeTillOpenText);
						StartCoroutine(Shutdown("Server Closing for TimeLock, Opens in: " + _timeTillOpenText));
						break;
					}
					TimeSpan timeTillTimelock = closeTime - DateTime.Now;
					_timeTillCloseText = LocalizationUtilities.GetTimespanTextBasic((int)timeTillTimelock.TotalSeconds);

					// Within ten minutes of closing, warnings repeat every 30 seconds instead of
					// every 300.
					if (timeTillTimelock < TimeSpan.FromMinutes(10f))
					{
						_timeTillOpenText = LocalizationUtilities.GetTimespanTextBasic((int)(openTime - DateTime.Now).TotalSeconds);
						fastLoop = true;

						string message = "!! Server shutting down for TimeLock period in " + _timeTillCloseText + ". Please get to a safe place and log out.";
						Debug.Log(message);

						if (GameState == EGameState.Hosting)
						{
							ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage(message, Color.red));
						}

						message = "!! Server will re-open again in " + _timeTillOpenText;
						Debug.Log(message);

						if (GameState == EGameState.Hosting)
						{
							ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage(message, Color.red));
						}

						InvalidateServerConfig();
					}
					else
					{
						string message = "This is a time-locked server that only operates during peak hours. Closing in: " + _timeTillCloseText;
						Debug.Log(message);

						if (GameState == EGameState.Hosting)
						{
							ChatManagerServer.Instance.SendChatMessage(new ServerChatMessage(message, Color.green));
						}

						InvalidateServerConfig();
					}
				}
				else
				{
					// While closed, the loop waits for the opening hour, then quits the process.
					if (openTime < DateTime.Now)
					{
						Debug.Log("Shutting down server for timelock open");
						Quit();
						break;
					}

					_timeTillOpenText = LocalizationUtilities.GetTimespanTextBasic((int)(openTime - DateTime.Now).TotalSeconds);
					string message = "This is a time-locked server that only operates during peak hours. Opening in: " + _timeTillOpenText;
					Debug.Log(message);

					InvalidateServerConfig();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}

			yield return fastLoop ? new WaitForSeconds(30f) : new WaitForSeconds(300f);
		}
	}

	/// <summary>
	/// Appends the time-lock status to the server name. A TimeLockStartHour of -1 means no time
	/// lock, so the plain name is returned.
	/// </summary>
	public string GetEffectiveGameName()
	{
		if (IsTimelockClosed)
		{
			return ServerConfig.GameName + " [TIMELOCK] Opens In: " + _timeTillOpenText;
		}

		return ServerConfig.GameName + (ServerConfig.TimeLockStartHour == -1 ? string.Empty : " [TIMELOCK] Closes In: " + _timeTillCloseText);
	}
}
