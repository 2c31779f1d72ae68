/*
 * Plain data shapes for master server results: a game record, the results of creating a game,
 * joining a game and heartbeats, a server list, and changelog text. Each is a set of public fields
 * or properties with no logic.
 */
using System;
using System.Collections.Generic;

public class MasterServerDataModel
{
	public class GameRecord
	{
		public Guid GameId { get; set; }
		public Guid PublicGameId { get; set; }
		public DateTime CreatedOn { get; set; }
		public DateTime LastHeartBeat { get; set; }
		public string Name { get; set; }
		public int MaxPlayers { get; set; }
		public int Port { get; set; }
		public string Map { get; set; }
		public int Mode { get; set; }
		public int Tag { get; set; }
		public bool HasPassword { get; set; }
		public string IpAddress { get; set; }
		public int CurrentPlayers { get; set; }
		public int ServerVersion { get; set; }
	}

	public class CreateGameResult
	{
		public GameRecord Game { get; set; }
		public bool Success { get; set; }
		public string Message { get; set; }
	}

    public class ChangeLogData
    {
        public string Data;
    }

	public class PlayerJoinGameResult
	{
		public Guid PlayerId { get; set; }
		public Guid GameId { get; set; }
		public bool Success { get; set; }
		public bool PlayerInGame { get; set; }
		public string Message { get; set; }
		public int Flags { get; set; }
	}

	/// <summary>
	/// Besides success and message, a heartbeat result carries a list of player GUIDs under
	/// KickList and a list of command strings.
	/// </summary>
	public class HeartBeatResult
	{
		public bool Success { get; set; }
		public string Message { get; set; }
		public List<Guid> KickList { get; set; }
		public List<string> CommandList { get; set; }
	}

	/// <summary>
	/// Wraps the list of game records returned for a server list.
	/// </summary>
	public class ServerListInfo
	{
		public List<GameRecord> Games;
	}

	/// <summary>
	/// Player join values: None is 0 and Admin is 1.
	/// </summary>
	public enum PlayerJoinFlags
	{
		None = 0,
		Admin = 1
	}
}
