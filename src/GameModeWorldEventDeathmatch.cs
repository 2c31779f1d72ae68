/*
 * Runs a server-side team deathmatch around world events. Start groups the scene's spawn points by
 * team id and makes sure there is at least one round gear setup, then launches MainLoop. MainLoop
 * waits for two players and at least one event container. It then balances teams, spawns everyone
 * with team and round gear, activates a random event, and waits until OnEventCompleted names a
 * winning team. New players join the smallest team and wait at spawn group 0, the staging area.
 * PlayerKilled sets two timers that SlowUpdate checks: one moves a dead player to staging, and a
 * later one respawns them into the live game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using uLink;
using UnityEngine;

public class GameModeWorldEventDeathmatch : GameModeBase<GameModeWorldEventDeathmatchConfiguration>, IProxyResolutionCallback
{
    #region Fields

    /// <summary>
    /// Spawn points already handed out this round; GetSpawnPoint skips them, and the set is cleared
    /// when a round finishes spawning.
    /// </summary>
    protected readonly HashSet<PlayerSpawnPoint> _usedSpawns = new HashSet<PlayerSpawnPoint>();

    protected GameModeTeamStructure _winningTeam;

    protected readonly Dictionary<PlayerIdentity, GameModePlayerData> _playerData = new Dictionary<PlayerIdentity, GameModePlayerData>();
    /// <summary>
    /// Spawn points keyed by team id; group 0 serves as the staging area. GetSpawnPoint indexes it
    /// directly, so a team id with no group throws KeyNotFoundException. Start only logs such
    /// teams.
    /// </summary>
    protected Dictionary<int, List<PlayerSpawnPoint>> _spawnGroups;

    protected bool _isWarmup;
    private bool _isInitialized;
    private BaseTownEvent _activeEvent;
    private InventoryState _currentItemSetup;

    /// <summary>
    /// Filled once by TryInit with the active event containers; StartRandomEvent picks from it.
    /// </summary>
    private readonly List<BaseTownEventDataContainer> DataContainers = new List<BaseTownEventDataContainer>();

    #endregion

    #region Methods

    public virtual void Start()
    {
        if (!uLink.Network.isServer)
        {
            return;
        }
        var spawns = FindObjectsOfType<PlayerSpawnPoint>();
        _spawnGroups = spawns.GroupBy(x => x.TeamId).ToDictionary(x => x.Key, x => x.ToList());
        foreach (var team in Configuration.Teams)
        {
            if (!_spawnGroups.ContainsKey(team.TeamId))
            {
                Debug.LogError("TeamID " + team.TeamId + "(" + team.TeamName + ") has no spawns defined");
            }
        }

        
        if(Configuration.GearRoundSetups.Count == 0)
        {
            Debug.LogWarning("No round based gear, defaulting to blankity blank");
            // With no round setups configured, an empty InventoryState is added, so rounds hand
            // out only team gear.
            Configuration.GearRoundSetups.Add(new InventoryState());
        }
        TryInit();

        StartCoroutine(MainLoop());
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (!uLink.Network.isServer)
        {
            return 0;
        }
        var time = Time.time;
        foreach (var playerData in _playerData.Values)
        {
            if (playerData.Entity == null)
            {
                continue;
            }
            try
            {
                // The live respawn is checked first, so once both timers have passed the player
                // goes straight into the game. Example: a death at t=100 with the default 5 and 20
                // second delays moves the player to staging after t=105, then spawns them live
                // after t=120.
                if (playerData.RespawnInGameTime > 0f && playerData.RespawnInGameTime < time)
                {
                    SpawnPlayerInLiveGame(playerData);
                }
                else if (playerData.RespawnAtTime > 0 && playerData.RespawnAtTime < time)
                {
                    MoveToStagingArea(playerData);
                    playerData.State = GameModePlayerState.Idle;
                    // Clearing the timer stops staging from repeating on every later tick.
                    playerData.RespawnAtTime = -1;
                }
            }
            catch (Exception e)
            {
                // Errors are caught per player, so one failure does not stop the respawns of the
                // rest.
                Debug.LogError("Exception in player respawn " + e.Message + e.StackTrace);
            }
        }

        return 1f;
    }

    /// <summary>
    /// Checks sources in order: the live entity, then a sleeper, then the stored state bytes. It
    /// returns false when none of them exist.
    /// </summary>
    public override bool IsDead(PlayerIdentity identity)
    {
        if (identity.ConnectedSession != null && identity.ConnectedSession.WorldPlayerEntity != null)
        {
            return identity.ConnectedSession.WorldPlayerEntity.PlayerStatManager.Dead;
        }
        if (identity.Sleeper != null)
        {
            return identity.Sleeper.IsDead;
        }
        if (identity.PlayerStateByes == null)
        {
            return false;
        }

        try
        {
            // The first boolean in the stored player state is read as the dead flag. A read
            // failure is logged and treated as alive.
            var stream = new BitStream(identity.PlayerStateByes, false);
            var ret = stream.ReadBoolean();

            return ret;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        return false;
    }

    public virtual IEnumerator MainLoop()
    {
        while (true)
        {
            // The round cannot start without two players and event containers. The inner loop
            // retries for up to 60 one-second ticks, then the chat reminder is sent again.
            while (GetPlayerCount() < 2 || !_isInitialized)
            {
                _isWarmup = true;
                Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Waiting for 2 players before starting the game", Color.yellow));
                for (var i = 0; i < 60; i++)
                {
                    TryInit();
                    if (GetPlayerCount() >= 2 && _isInitialized)
                    {
                        break;
                    }

                    yield return new WaitForSeconds(1f);
                }
            }

            _isWarmup = false;
            BalanceTeams();

            Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Starting Round", Color.green));

            yield return new WaitForSeconds(3f);
            _winningTeam = null;

            // Any event still running from the last round is forced to shut down before players
            // are spawned.
            ShutdownEvent();

            try
            {
                StartRounnd();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception in round start " + e.Message + e.StackTrace);
            }
            
            yield return new WaitForSeconds(3f);

            StartRandomEvent();

            // Yields once per frame; only OnEventCompleted sets the winner.
            while (_winningTeam == null)
            {
                yield return null;
            }

            Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage(_winningTeam.TeamName + " wins the round!", _winningTeam.TeamColor));

            yield return new WaitForSeconds(5f);
        }
    }

    private void OnEventCompleted(PlayerIdentity playerIdentity)
    {
        // The handler is unsubscribed before the reference is cleared, so a completed event cannot
        // call back again.
        _activeEvent.OnCompleted -= OnEventCompleted;
        _activeEvent = null;

        // A null identity means the event finished with no winner, so another event starts and all
        // players are spawned again while the round goes on.
        if (playerIdentity == null)
        {
            StartRandomEvent();
            StartRounnd();
            return;
        }

        _winningTeam = _playerData[playerIdentity].Team;
    }

    private void StartRandomEvent()
    {
        ShutdownEvent();

        // TryInit must have added at least one container; MainLoop only gets here once
        // _isInitialized is true. The handler is attached after Activate.
        _activeEvent = DataContainers.Random().Instance;

        _activeEvent.Activate();
        _activeEvent.OnCompleted += OnEventCompleted;
    }

    private void ShutdownEvent()
    {
        if (_activeEvent != null)
        {
            _activeEvent.ForceShutdown();
        }
    }

    protected virtual void StartRounnd()
    {
        var biggestTeamCount = 0;
        foreach (var gameModeTeamStructure in Configuration.Teams)
        {
            if (gameModeTeamStructure.Players.Count > biggestTeamCount)
            {
                biggestTeamCount = gameModeTeamStructure.Players.Count;
            }
        }

        // One random round setup is shared by every player for the whole round; respawns reuse it
        // through SpawnPlayerInLiveGame.
        _currentItemSetup = Configuration.GearRoundSetups.Random();
        foreach (var team in Configuration.Teams)
        {
            var players = team.Players.Randomize(1324).ToList();
            for (var i = 0; i < players.Count; i++)
            {
                var p = team.Players[i];

                if (p.Entity == null)
                {
                    continue;
                }
                SpawnPlayerInLiveGame(p);
            }


        }
        foreach (var team in Configuration.Teams)
        {
            team.State = GameModeTeamState.Active;
        }
        // Each player spawned this round has claimed a spawn point, so clearing the set makes all
        // points free for later respawns.
        _usedSpawns.Clear();
    }

    public void SpawnPlayerInLiveGame(GameModePlayerData gameModePlayerData)
    {
        // Inventory sync is paused while items are cleared and given. The finally block resumes it
        // even on the early return or an exception.
        gameModePlayerData.Entity.Storage.SuspendSync();

        try
        {
            CleanPlayer(gameModePlayerData);

            // Without team gear, the player is left with an emptied inventory and is not spawned.
            if (gameModePlayerData.TeamGear == null)
            {
                Debug.LogError("Teamgear was null");
                return;
            }

            gameModePlayerData.TeamGear.GiveItemsTo(gameModePlayerData.Entity.Storage, true);
            _currentItemSetup.GiveItemsTo(gameModePlayerData.Entity.Storage, true);

            // Both timers are reset, so SlowUpdate will not stage or respawn this player again
            // until the next death.
            gameModePlayerData.RespawnInGameTime = -1;
            gameModePlayerData.RespawnAtTime = -1;
            gameModePlayerData.State = GameModePlayerState.Respawning;
            var spawn = GetSpawnPoint(gameModePlayerData.Team.TeamId);
            SpawnAtLocation(gameModePlayerData, spawn);
        }
        catch (Exception e)
        {
            Debug.Log("Exception in giving player items: " + e.Message + " " + e.StackTrace);
        }
        finally
        {
            gameModePlayerData.Entity.Storage.ResumeSync();
        }
    }

    public override void PlayerLoaded(PlayerSession session)
    {
        if (!uLink.Network.isServer)
        {
            return;
        }

        if (Configuration.SpawnWindow != null)
        {
            PlayerSpawnManager.Instance.OpenSpawnWindow(session.Player, BuildOpenWindowStream(session.Identity));
        }
        else
        {
            Debug.LogError("spawn window in GameModeConfig was null, spawning player entity with default options");
            // The fallback skips the window and spawns the entity at a random spawn point's
            // position.
            PlayerSpawnManager.Instance.SpawnPlayerEntity(session.Player, PlayerSpawnManager.Instance.GetRandomPlayerSpawnPoint().GetSpawnPosition());
        }
    }

    private BitStreamPooled BuildOpenWindowStream(PlayerIdentity identity)
    {
        // The field order here is the wire layout: a customisation flag, the customisation when
        // present, a false flag, an empty string and another false flag. Changing the order
        // changes what the receiver reads.
        var ret = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();

        var exists = identity.Customisation != null;

        ret.Stream.WriteBoolean(exists);
        if (exists)
        {
            ret.Stream.Write(identity.Customisation);
        }

        ret.Stream.WriteBoolean(false);

        ret.Stream.WriteString(string.Empty);
        ret.Stream.WriteBoolean(false);

        return ret;
    }

    public override void PlayerEntitySpawned(PlayerSession session)
    {
        InitPlayer(session);
    }

    public void BalanceTeams()
    {
        var maxIterations = 0;
        // OrderBy is lazy, so First() and Last() each sort again. A gap of one or less counts as
        // balanced.
        var teams = Configuration.Teams.OrderBy(x => x.Players.Count);
        var biggestTeam = teams.Last();
        var smallestTeam = teams.First();

        if (biggestTeam.Players.Count - smallestTeam.Players.Count <= 1)
        {
            return;
        }

        Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Rebalancing teams...", Color.yellow));

        // Each pass moves one random player from the largest team to the smallest, for at most 30
        // moves. Team sizes 5 and 1 go to 4 and 2, then 3 and 3, and the loop stops.
        while (maxIterations < 30)
        {
            var orderedTeams = Configuration.Teams.OrderBy(x => x.Players.Count);
            var fromTeam = orderedTeams.Last();
            var toTeam = orderedTeams.First();

            if (fromTeam.Players.Count - toTeam.Players.Count > 1)
            {
                var player = fromTeam.Players.Random();

                fromTeam.Players.Remove(player);

                InitTeam(player, toTeam);
            }
            else
            {
                break;
            }

            maxIterations++;
        }
    }

    protected virtual void InitPlayer(PlayerSession session)
    {
        var playerData = new GameModePlayerData();
        playerData.Entity = session.WorldPlayerEntity;
        // Dictionary.Add throws if the identity is already registered, which stops the rest of
        // setup.
        _playerData.Add(session.Identity, playerData);

        // Ties in size go to the team listed first in the configuration, because OrderBy is a
        // stable sort.
        var assignedTeam = Configuration.Teams.OrderBy(x => x.Players.Count).First();

        InitTeam(playerData, assignedTeam);

        MoveToStagingArea(playerData);
    }

    protected virtual void InitTeam(GameModePlayerData player, GameModeTeamStructure assignedTeam)
    {
        // The assignment message goes only to the connection that owns the player's entity.
        Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("You have been assigned to team: " + assignedTeam.TeamName, assignedTeam.TeamColor), player.Entity.networkView.owner);
        assignedTeam.Players.Add(player);
        player.Entity.PlayerStatManager.TeamId = assignedTeam.TeamId;
        // A team gear setup is drawn again at every assignment, so a player moved by BalanceTeams
        // gets the new team's gear.
        player.TeamGear = assignedTeam.GearSetups.Random();
        player.Team = assignedTeam;
        UpdateTeamState(assignedTeam);
    }

    public override void PlayerDisconnected(PlayerSession session)
    {
        if (!uLink.Network.isServer)
        {
            return;
        }
        GameModePlayerData playerData;
        if (!_playerData.TryGetValue(session.Identity, out playerData))
        {
            return;
        }
        // The player is removed from both the team and the lookup, so later respawn ticks and
        // BalanceTeams no longer see them.
        playerData.Team.Players.Remove(playerData);
        _playerData.Remove(session.Identity);

        UpdateTeamState(playerData.Team);
        UpdateGameState();
    }

    private void MoveToStagingArea(GameModePlayerData player)
    {
        CleanPlayer(player);

        // Staging always uses spawn group 0 and gives only team gear, not round gear.
        var spawn = GetSpawnPoint(0);
        SpawnAtLocation(player, spawn);
        player.TeamGear.GiveItemsTo(player.Entity.Storage, true);

        player.State = GameModePlayerState.Idle;
    }

    private void CleanPlayer(GameModePlayerData player)
    {
        InventoryUtilities.ClearItems(player.Entity.Storage);
    }

    public void SpawnAtLocation(GameModePlayerData player, ISpawnPoint spawnPoint)
    {
        // The player leaves any vehicle before being moved.
        if (player.Entity.Motor.InsideVehicle)
        {
            player.Entity.Motor.InitiateExitVehicle(Vector3.zero);
        }

        var pos = spawnPoint.GetSpawnPosition();

        player.Entity.Stats.ReInitialize(true);

        // Stats are reinitialized before the respawn RPC to all clients, which carries the
        // position and an identity rotation.
        player.Entity.RPC("NetRespawn", RPCMode.All, pos, Quaternion.identity);

        spawnPoint.OnPlayerSpawned(player.Entity.PlayerStatManager.AttachedIdentity);
    }

    private PlayerSpawnPoint GetSpawnPoint(int groupId)
    {
        var spawns = _spawnGroups[groupId];
        if (spawns.Count == 0)
        {
            Debug.LogError("Spawn group " + groupId + " has no spawns");
            return null;
        }
        // Spawn points still free are preferred. If Random() yields null, for example when the
        // whole group is used, the first spawn is returned and is not recorded as used.
        var ret = spawns.Where(x => !_usedSpawns.Contains(x)).ToList().Random();
        if (ret == null)
        {
            return spawns.First();
        }
        _usedSpawns.Add(ret);
        return ret;
    }

    private int GetPlayerCount()
    {
        return _playerData.Count;
    }

    protected virtual void UpdateTeamState(GameModeTeamStructure team)
    {
        team.State = team.Players.Count > 0 ? GameModeTeamState.Active : GameModeTeamState.Idle;
    }
    public override void PlayerKilled(PlayerIdentity identity, EntityEffectSourceData source)
    {
        if (!uLink.Network.isServer)
        {
            return;
        }

        if (GameManager.Instance.ServerConfig.ChatDeathMessagesEnabled)
        {
            Singleton<ChatManagerServer>.Instance.SendChatMessage(new PlayerDeathMessage(identity.Name, identity.SteamId.m_SteamID, source));
        }

        var playerSession = identity.ConnectedSession;

        if (playerSession != null)
        {
            var reference = playerSession.WorldPlayerEntity;
            if (reference.PlayerStatManager.AttachedIdentity == null)
            {
                return;
            }
            GameModePlayerData playerData;
            if (_playerData.TryGetValue(reference.PlayerStatManager.AttachedIdentity, out playerData))
            {
                // The staging timer restarts on every death. The live respawn timer is only set
                // when none is pending, so dying again while waiting does not push it back.
                playerData.RespawnAtTime = Time.time + Configuration.DeathRespawnTime;
                if (playerData.RespawnInGameTime < 0)
                {
                    playerData.RespawnInGameTime = Time.time + Configuration.SinbinRespawnTime;
                }
                playerData.State = GameModePlayerState.Idle;
                UpdateTeamState(playerData.Team);
                UpdateGameState();
            }
        }
    }

    /// <summary>
    /// A hook for subclasses that PlayerKilled and PlayerDisconnected call; here it does nothing.
    /// </summary>
    protected virtual void UpdateGameState()
    {

    }

    #endregion

    public void OnNetInstantiate()
    {
        // Clears the flag so TryInit scans for event containers again.
        _isInitialized = false;
    }

    private void TryInit()
    {
        if (_isInitialized)
        {
            return;
        }

        var dataContainers = FindObjectsOfType<BaseTownEventDataContainer>();
        foreach(var c in dataContainers)
        {
            // Inactive containers and those without a network prefab are skipped. The flag becomes
            // true only once at least one container is added.
            if (!c.gameObject.activeInHierarchy || c.NetworkObjectPrefab == null)
            {
                continue;
            }

            c.CreateNetworkVersion();
            DataContainers.Add(c);
            _isInitialized = true;
        }
    }

    /// <summary>
    /// Resolves proxy references in every team and every round gear setup in the configuration.
    /// </summary>
    public void ResolveProxyReferences()
    {
        foreach (var team in Configuration.Teams)
        {
            team.ResolveProxyReferences();
        }

        foreach (var setup in Configuration.GearRoundSetups)
        {
            setup.ResolveProxyReferences();
        }
    }
}
