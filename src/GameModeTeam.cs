/*
 * Data holders for team-based modes: a serialisable team definition with gear setups and
 * per-player records. ResolveProxyReferences resolves each gear setup in turn.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;

[Serializable]
[SDKScript]
public class GameModeTeamStructure : IProxyResolutionCallback
{
	public int TeamId;
	public string TeamName;
	public Color TeamColor;
	/// <summary>
	/// State and Players are runtime-only and are not serialised with the team.
	/// </summary>
	[NonSerialized]
	public int State;
	public List<InventoryState> GearSetups = new List<InventoryState>();
	[NonSerialized]
	public List<GameModePlayerData> Players = new List<GameModePlayerData>();

	public void ResolveProxyReferences()
	{
		for (int i = 0; i < GearSetups.Count; i++)
		{
			InventoryState setup = GearSetups[i];
			setup.ResolveProxyReferences();
		}
	}
}
[SDKScript]
public class GameModePlayerData
{
	public EntityReferenceCache Entity;
	public GameModeTeamStructure Team;
	public InventoryState TeamGear;
	/// <summary>
	/// Per-player respawn timing and state, linked back to its team and gear.
	/// </summary>
	public float RespawnAtTime;
	public float RespawnInGameTime;
	public int State;
}
