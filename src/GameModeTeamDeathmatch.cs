/*
 * Runs a server-side team deathmatch in rounds. A coroutine waits until at least two players are
 * registered, balances the teams, then equips and spawns each team member and waits for a single
 * team to remain alive. Players are registered when their entity spawns, put on the smallest team
 * and respawned. A kill marks the player out and schedules a respawn time, which SlowUpdate acts
 * on. During warmup a respawn uses the team's spawns; during a round it uses staging group 0. Team
 * and game state are recomputed after kills, disconnects and round starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class GameModeTeamDeathmatch : GameModeBase<GameModeDeathmatchConfiguration>, IProxyResolutionCallback
{
	/// <summary>
	/// Set by UpdateGameState; MainLoop clears it before each round and polls it every frame to end
	/// the round.
	/// </summary>
	protected GameModeTeamStructure _winningTeam;
	/// <summary>
	/// Spawn points handed out since the last clear; GetSpawnPoint prefers points not in this set.
	/// </summary>
	protected readonly HashSet<PlayerSpawnPoint> _usedSpawns = new HashSet<PlayerSpawnPoint>();
	/// <summary>
	/// Entries are added in InitPlayer and removed on disconnect, so its count is the player count
	/// MainLoop waits on.
	/// </summary>
	protected readonly Dictionary<PlayerIdentity, GameModePlayerData> _playerData = new Dictionary<PlayerIdentity, GameModePlayerData>();
	/// <summary>
	/// Spawn points keyed by TeamId; group 0 also serves as the staging area.
	/// </summary>
	protected Dictionary<int, List<PlayerSpawnPoint>> _spawnGroups;
	protected bool _isWarmup;
	/// <summary>
	/// Round gear by slot: index i goes to the i-th player of every team, so same-slot players on
	/// different teams get the same round gear.
	/// </summary>
	List<InventoryState> _currentInventoryStates = new List<InventoryState>();

	public virtual void Start()
	{
		if (!uLink.Network.isServer)
		{
			return;
		}

		PlayerSpawnPoint[] points = FindObjectsOfType<PlayerSpawnPoint>();
		// A team with no spawn points gets no key here, which the check below reports.
		_spawnGroups = points.GroupBy(x => x.TeamId).ToDictionary(x => x.Key, x => x.ToList());
		foreach (var team in Configuration.Teams)
		{
			if (!_spawnGroups.ContainsKey(team.TeamId))
			{
				Debug.LogError("TeamID " + team.TeamId + "(" + team.TeamName + ") has no spawns defined");
			}
		}

		if (Configuration.GearRoundSetups.Count == 0)
		{
			Debug.LogWarning("No round based gear, defaulting to blankity blank");
			// Gives StartRounnd's Random() pick at least one entry to choose from.
			Configuration.GearRoundSetups.Add(new InventoryState());
		}


		StartCoroutine(MainLoop());
	}


	/// <summary>
	/// Respawns each player whose RespawnAtTime is positive and already past; SpawnAtLocation sets
	/// it to -1, so the player is not respawned again next tick. Exceptions are caught per player
	/// so the others still run.
	/// </summary>
	public override float SlowUpdate(float tickSizes)
	{
		if (!uLink.Network.isServer)
		{
			return 0f;
		}

		var time = UnityEngine.Time.time;
		foreach (var player in _playerData)
		{
			var playerView = player.Value;
			if (playerView.Entity == null)
			{
				continue;
			}

			try
			{
				if (playerView.RespawnAtTime > 0 && playerView.RespawnAtTime < time)
				{
					RespawnPlayer(playerView);
				}
			}
			catch(Exception e)
			{
				Debug.LogError("Exception in player respawn " + e.Message + e.StackTrace);
			}
		}

		return 1f;
	}

	/// <summary>
	/// Checks the live entity first, then the sleeper, then the stored state bytes, whose first
	/// boolean is the dead flag; no bytes or unreadable bytes count as alive.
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
			var stream = new uLink.BitStream(identity.PlayerStateByes, false);
			var isDead = stream.ReadBoolean();
			return isDead;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// A player respawned mid-round goes to staging with only team gear and State unchanged, so
	/// they stay out of the round until StartRounnd.
	/// </summary>
	protected virtual void RespawnPlayer(GameModePlayerData player)
	{
		if (this._isWarmup)
		{
			var spawn = GetSpawnPoint(player.Team.TeamId);
			SpawnAtLocation(player, spawn);
		}
		else
		{
			MoveToStagingArea(player);
		}
	}

	public virtual IEnumerator MainLoop()
	{
		while (true)
		{
			while (GetPlayerCount() < 2)
			{
				this._isWarmup = true;
				Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Waiting for 2 players before starting the game", Color.yellow, true));
				// Polls once a second for up to 60 seconds, so the waiting message repeats about
				// every minute until two players are registered.
				for (var i = 0; i < 60; i++)
				{
					if (GetPlayerCount() >= 2)
					{
						break;
					}

					yield return new WaitForSeconds(1);
				}
			}

			_isWarmup = false;
			BalanceTeams();

			Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Starting Round", Color.green, true));

			yield return new WaitForSeconds(3);

			_winningTeam = null;

			try
			{
				StartRounnd();
			}
			catch(Exception e)
			{
				Debug.LogError("Exception in round start " + e.Message + e.StackTrace);
			}
			// StartRounnd only updates team states; the winner is set later by UpdateGameState
			// from a kill or disconnect.
			while (_winningTeam == null)
			{
				yield return null;
			}

			Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage(_winningTeam.TeamName + " wins the round!", _winningTeam.TeamColor, true));
			yield return new WaitForSeconds(5);
		}
	}

	protected virtual void StartRounnd()
	{
		this._currentInventoryStates.Clear();
		int maxPlayersPerTeam = 0;
		foreach (var x in Configuration.Teams)
		{
			if (x.Players.Count > maxPlayersPerTeam)
			{
				maxPlayersPerTeam = x.Players.Count;
			}
		}
		// Example: teams of 3 and 2 players give 3 round gear picks, enough for every index of the
		// largest team.
		for (var i = 0; i < maxPlayersPerTeam; i++)
		{
			this._currentInventoryStates.Add(Configuration.GearRoundSetups.Random());
		}

		foreach (var team in Configuration.Teams)
		{
			var keyVals = team.Players.Randomize(1324).ToList();

			for (int index = 0; index < keyVals.Count; index++)
			{
				// Players are taken from team.Players in list order, and index also selects the
				// round gear slot.
				var player = team.Players[index];

				if (player.Entity == null)
				{
					continue;
				}
				// Sync stays suspended while items are cleared and given; the finally block
				// resumes it on every exit from the try, including the return and continue.
				player.Entity.Storage.SuspendSync();
				try
				{
					CleanPlayer(player);
					if(player.TeamGear == null)
					{
						Debug.LogError("Teamgear was null");
						// This return leaves StartRounnd at once, so later players,
						// UpdateTeamState and the spawn clear are skipped.
						return;
					}
					player.TeamGear.GiveItemsTo(player.Entity.Storage, true);
					_currentInventoryStates[index].GiveItemsTo(player.Entity.Storage, true);

					var spawn = GetSpawnPoint(player.Team.TeamId);
					SpawnAtLocation(player, spawn);
					// State 1 marks the player alive in the round; UpdateTeamState counts a team
					// alive if any member has State above 0.
					player.State = 1;
				}
				catch(Exception e)
				{
					Debug.Log("Exception in giving player items: " + e.Message + " " + e.StackTrace);
					continue;
				}
				finally
				{
					player.Entity.Storage.ResumeSync(); // Don't forget to resume syncing on the player
				}
			}
		}

		foreach (var team in Configuration.Teams)
		{
			UpdateTeamState(team);
		}

		// Clearing after everyone has spawned makes all points free again for later respawns.
		_usedSpawns.Clear();
	}

	public override void PlayerLoaded(PlayerSession session)
	{
		if (!uLink.Network.isServer)
		{
			return;
		}

		// Opens the spawn window when one is configured; otherwise spawns the entity at once at a
		// random spawn point.
		if (Configuration.SpawnWindow != null)
		{
			Singleton<PlayerSpawnManager>.Instance.OpenSpawnWindow(session.Player, BuildOpenWindowStream(session.Identity));
		}
		else
		{
			Debug.LogError("spawn window in GameModeConfig was null, spawning player entity with default options");
			Singleton<PlayerSpawnManager>.Instance.SpawnPlayerEntity(session.Player, Singleton<PlayerSpawnManager>.Instance.GetRandomPlayerSpawnPoint().GetSpawnPosition());
		}
	}

	/// <summary>
	/// Writes a flag telling whether customisation follows, then the customisation if present, then
	/// three fixed fields.
	/// </summary>
	BitStreamPooled BuildOpenWindowStream(PlayerIdentity identity)
	{
		var bs = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();

		bool customise = identity.Customisation != null;
		bs.Stream.WriteBoolean(customise);
		if (customise)
		{
			bs.Stream.Write(identity.Customisation);
		}

		bs.Stream.WriteBoolean(false);
		bs.Stream.WriteString(string.Empty);
		bs.Stream.WriteBoolean(false);

		return bs;
	}

	public override void PlayerEntitySpawned(PlayerSession session)
	{
		InitPlayer(session);
	}

	/// <summary>
	/// Example: teams of 5 and 1 move one random player at a time, 5/1 to 4/2 to 3/3, then stop.
	/// Moves continue until sizes differ by at most one, capped at 30.
	/// </summary>
	public void BalanceTeams()
	{
		int tries = 0;
		//Work out if the teams are actually unbalanced, bail if not
		var teams = this.Configuration.Teams.OrderBy(x => x.Players.Count);
		GameModeTeamStructure largestTeam = teams.Last();
		GameModeTeamStructure smallestTeam = teams.First();
		if (largestTeam.Players.Count - smallestTeam.Players.Count <= 1)
		{
			return;
		}
	
		Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("Rebalancing teams...", Color.yellow, true));

		while(tries < 30)
		{
			teams = this.Configuration.Teams.OrderBy(x => x.Players.Count);
			largestTeam = teams.Last();
			smallestTeam = teams.First();

			if (largestTeam.Players.Count - smallestTeam.Players.Count > 1)
			{
				var randomPlayer = largestTeam.Players.Random();
				largestTeam.Players.Remove(randomPlayer);
				InitTeam(randomPlayer, smallestTeam);
			} else
			{
				break;
			}

			tries++;
		}
	}

	/// <summary>
	/// Dictionary.Add throws if the identity is already registered. The player joins the team with
	/// the fewest members, the earliest in configuration order on ties, then respawns by the
	/// current warmup state.
	/// </summary>
	protected virtual void InitPlayer(PlayerSession session)
	{
		var playerData = new GameModePlayerData();
		playerData.Entity = session.WorldPlayerEntity;
		this._playerData.Add(session.Identity, playerData);

		var smallestTeam = Configuration.Teams.OrderBy(x => x.Players.Count).First();

		InitTeam(playerData, smallestTeam);

		RespawnPlayer(playerData);
	}

	/// <summary>
	/// Also picks the player's team gear at random; the chat message goes only to that player's
	/// connection.
	/// </summary>
	protected virtual void InitTeam(GameModePlayerData player, GameModeTeamStructure assignedTeam)
	{
		Singleton<ChatManagerServer>.Instance.SendChatMessage(new ServerChatMessage("You have been assigned to team: " + assignedTeam.TeamName, assignedTeam.TeamColor, true), player.Entity.networkView.owner);
		assignedTeam.Players.Add(player);
		player.Entity.PlayerStatManager.TeamId = assignedTeam.TeamId;
		player.TeamGear = assignedTeam.GearSetups.Random();
		player.Team = assignedTeam;
	}

	/// <summary>
	/// Recomputing state after removal lets a round end when the leaving player was their team's
	/// last living member.
	/// </summary>
	public override void PlayerDisconnected(PlayerSession session)
	{
		if (!uLink.Network.isServer) return;

		GameModePlayerData data;
		if (!_playerData.TryGetValue(session.Identity, out data))
		{
			return;
		}

		data.Team.Players.Remove(data);
		_playerData.Remove(session.Identity);

		UpdateTeamState(data.Team);
		UpdateGameState();
	}

	void MoveToStagingArea(GameModePlayerData player)
	{
		CleanPlayer(player);
		var spawn = GetSpawnPoint(0);
		SpawnAtLocation(player, spawn);
		player.TeamGear.GiveItemsTo(player.Entity.Storage, true);
	}

	/// <summary>
	/// Empties the entity's storage before new gear is given.
	/// </summary>
	void CleanPlayer(GameModePlayerData player)
	{
		InventoryUtilities.ClearItems(player.Entity.Storage, false, 0, 500);
	}

	/// <summary>
	/// Exits any vehicle first and cancels a pending respawn. Then reinitialises stats, tells all
	/// clients to respawn at the position, and notifies the spawn point.
	/// </summary>
	public void SpawnAtLocation(GameModePlayerData player, ISpawnPoint spawnPoint)
	{
		if (player.Entity.Motor.InsideVehicle)
		{
			player.Entity.Motor.InitiateExitVehicle(Vector3.zero);
		}

		var position = spawnPoint.GetSpawnPosition();

		player.RespawnAtTime = -1;

		player.Entity.Stats.ReInitialize(true);

		player.Entity.RPC("NetRespawn", uLink.RPCMode.All, position, Quaternion.identity);

		spawnPoint.OnPlayerSpawned(player.Entity.PlayerStatManager.AttachedIdentity);
	}

	/// <summary>
	/// Returns the first unused point in the group and marks it used. When all are used, it returns
	/// the first point without marking it. An empty group gives null.
	/// </summary>
	PlayerSpawnPoint GetSpawnPoint(int groupId)
	{
		var spawns = _spawnGroups[groupId];
		if (spawns.Count == 0)
		{
			Debug.LogError("Spawn group " + groupId + " has no spawns");
			return null;
		}

		var spawn = spawns.FirstOrDefault(x => !_usedSpawns.Contains(x));
		if (spawn == null)
		{
			// Just grab one
			return spawns.First();
		}

		_usedSpawns.Add(spawn);

		return spawn;
	}

	int GetPlayerCount()
	{
		return this._playerData.Count;
	}

	protected virtual void UpdateTeamState(GameModeTeamStructure team)
	{
		// A team is 1 while any member has State above 0, else 0.
		team.State = team.Players.Exists(x => x.State > 0) ? 1 : 0;
	}

	/// <summary>
	/// Example: killed at time 100 with RespawnTime 5, the player is respawned by the first
	/// SlowUpdate after 105.
	/// </summary>
	public override void PlayerKilled(PlayerIdentity identity, EntityEffectSourceData source)
	{
		if (!uLink.Network.isServer) return;

		var session = identity.ConnectedSession;
		if (session == null)
			return;

		var entity = session.WorldPlayerEntity;


		if (entity.PlayerStatManager.AttachedIdentity == null)
		{
			return;
		}

		GameModePlayerData data;
		if (!_playerData.TryGetValue(entity.PlayerStatManager.AttachedIdentity, out data))
		{
			return;
		}

		data.RespawnAtTime = Time.time + Configuration.RespawnTime;
		data.State = 0;

		UpdateTeamState(data.Team);
		UpdateGameState();
	}

	protected virtual void UpdateGameState()
	{
		if (this._winningTeam != null)
		{
			return;
		}

		// A winner is set only when exactly one team is alive; if no team is alive, none is
		// chosen.
		if (Configuration.Teams.Count(x => x.State == 1) == 1)
		{
			this._winningTeam = Configuration.Teams.First(x => x.State == 1);
		}
	}

	/// <summary>
	/// Resolves references in the team and round gear configurations.
	/// </summary>
	public void ResolveProxyReferences()
	{
		foreach (var team in Configuration.Teams)
		{
			team.ResolveProxyReferences();
		}

		foreach (var gear in Configuration.GearRoundSetups)
		{
			gear.ResolveProxyReferences();
		}
	}
}
