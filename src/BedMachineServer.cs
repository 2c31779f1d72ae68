/*
 * Server side of a bed that acts as a player respawn point with a cooldown that can be bought down
 * with amber from its inventory. On network start it registers with PlayerSpawnManager. Every
 * change to owner, primary flag, cooldown or storage goes through InvalidateServer, which replaces
 * the buffered SyncData RPC that BedMachineClient receives. A player has at most one primary bed
 * among the tracked beds, because SetStpawn clears the flag on the owner's other beds. The owner
 * and remaining cooldown persist through save and load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BedMachineServer : RefTrackedBehavior<BedMachineServer>, IComponentSerializable, ISpawnPoint
{
	private IUsable _usableBase;
	private Inventory _storage;

	public PlayerIdentity Owner;
	private bool _isPrimarySpawn = false;

	public float RespawnCooldownTime = 180f; //time in seconds
	/// <summary>
	/// Absolute Time.time at which the owner may respawn here; zero or a past time means available
	/// now.
	/// </summary>
	protected float _nextRespawnAvailable = 0f;

	private void Awake()
	{
		_usableBase = gameObject.GetComponentByInterface<IUsable>();
		_storage = gameObject.GetComponent<Inventory>();
		_storage.Invalidated += StorageOnInvalidated;
	}

	protected override void NetworkStart()
	{
		if (PhysicsHelpers.IsInRock(this.transform.position))
		{
			Debug.LogWarning(String.Format("bed detected in rock!\ndestroying stake @ {0}", this.transform.position));
			// The bed is destroyed after a short delay, but this method still registers it and
			// syncs below; OnNetDestroy later deregisters it.
			Invoke("DelayDestroy", 0.1f);
		}

		_storage.Enabled = true;
		_storage.Invalidate();
		Singleton<PlayerSpawnManager>.Instance.RegisterSpawnPoint(this);
		InvalidateServer();
		// Each newly started bed begins on a full cooldown, 180 seconds by default.
		_nextRespawnAvailable = RespawnCooldownTime + Time.time; //set the timer for the first respawn
	}

	public void RemovePrimarySpawn()
	{
		if (_isPrimarySpawn)
		{
			_isPrimarySpawn = false;
			InvalidateServer();
		}
	}

	public void SetOwner(PlayerIdentity identity)
	{
		Owner = identity;
		InvalidateServer();
	}

	protected void DelayDestroy()
	{
		Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Equals(null) also catches a destroyed Unity component that has not yet been garbage
		// collected.
		if ((null != _storage) && (!_storage.Equals(null)))
		{
			_storage.Invalidated -= StorageOnInvalidated;
		}
	}

	private void StorageOnInvalidated(Inventory sender)
	{
		// Inactive beds skip the resync when their inventory changes.
		if (gameObject.activeSelf)
		{
			InvalidateServer();
		}
	}

	[uLink.RPC]
	public void SetSpawnServer(uLink.NetworkMessageInfo info)
	{
		// Refused requests come from dead players and from players who are neither the network
		// owner nor allowed by the usable component.
		if (!HasAuthority(info.sender))
		{
			Singleton<AlertManager>.Instance.ParameterisedAlertServer("No Permission", string.Empty, info.sender);
			return;
		}

		var go = GameManagerUtilities.GetPlayerEntity(info.sender);
		if(null == go)
		{
			return;
		}

		var identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
		SetStpawn(identity);
	}

	public void SetStpawn(PlayerIdentity identity)
	{
		// Only the recorded owner can make a bed primary; other identities are ignored silently.
		if (identity != Owner)
			return;

		// remove other primary spawn points for this player
		foreach (KeyValuePair<Transform, BedMachineServer> entry in RefTrackedBehavior<BedMachineServer>.GetEnumerator())
		{
			BedMachineServer bed = entry.Value;
			if (bed.Owner == this.Owner)
				bed.RemovePrimarySpawn();
		}

		_isPrimarySpawn = true;
		InvalidateServer();
		Singleton<PlayerSpawnManager>.Instance.SetHasBedSpawn(identity, true);
	}

	private void InvalidateServer()
	{
		// Removing the old buffered call first means a client that joins late receives only the
		// latest state.
		RemoveRPCsByName("SyncData");
		this.RPC("SyncData", uLink.RPCMode.OthersBuffered, _isPrimarySpawn, Owner != null ? Owner.Name : string.Empty,
			Owner != null ? Owner.SteamId.ToString() : string.Empty, _nextRespawnAvailable - Time.time + (float) uLink.NetworkTime.serverTime);
	}

	public void SerializeForSave(uLink.BitStream stream)
	{
		// Owner must be set before saving, because its SteamId is read without a null check.
		stream.WriteUInt64(Owner.SteamId.m_SteamID);
		stream.WriteBoolean(_isPrimarySpawn);
		// Only the remaining seconds are saved, since Time.time restarts with each session.
		stream.WriteSingle(_nextRespawnAvailable - Time.time);
	}

	public void DeSerializeForSave(uLink.BitStream stream)
	{
		Owner = Singleton<GameManager>.Instance.GetIdentity(stream.ReadUInt64());
		_isPrimarySpawn = stream.ReadBoolean();
		//our saved time needs to be added to our current time as our cooldown persists
		_nextRespawnAvailable = stream.ReadSingle() + Time.time;
		InvalidateServer();
		_storage.Invalidate();
	}

	protected override void OnNetDestroy()
	{
		base.OnNetDestroy();
		// Deregistration and clearing the bed-spawn flag happen only on the server.
		if (uLink.Network.isServer == false)
			return;

		Singleton<PlayerSpawnManager>.Instance.DeregisterSpawnPoint(this);
		if (_isPrimarySpawn)
		{
			Singleton<PlayerSpawnManager>.Instance.SetHasBedSpawn(Owner, false);
		}
	}

	private bool HasAuthority(uLink.NetworkPlayer player)
	{
		var playerObject = GameManagerUtilities.GetPlayerEntity(player);

		var playerStatManager = playerObject.GetComponent<PlayerStatManager>();

		if (playerStatManager.Dead)
		{
			return false;
		}

		if (this.networkView.owner == player)
		{
			return true;
		}

		return _usableBase.IsAllowed(playerStatManager.RefCache.InteractServer);
	}

	#region ISpawnPoint
	/// <summary>
	/// Evaluates to 2.
	/// </summary>
	public byte GetSpawnPriority() { return (byte)1 + (byte)1; }

	public Vector3 GetSpawnPosition()
	{
		return transform.position + Vector3.up * 0.5f;
	}

	public bool CanSpawnPlayer(PlayerIdentity identity)
	{
		// Only the owner can spawn here, and only while this bed is primary.
		return ((Owner == identity) && _isPrimarySpawn);
	}

	public double GetSpawnAvailableTime(PlayerIdentity identity)
	{
		return _nextRespawnAvailable - Time.time + uLink.NetworkTime.serverTime;
	}

	public void OnPlayerSpawned(PlayerIdentity playerIdentity)
	{
		ResetSpawnTimer(playerIdentity);
		// A respawn restarts the cooldown on every tracked bed owned by this player, not only the
		// one used; ResetSpawnTimer skips beds with other owners.
		foreach (KeyValuePair<Transform, BedMachineServer> entry in RefTrackedBehavior<BedMachineServer>.GetEnumerator())
		{
			if (entry.Value == this)
				continue;

			entry.Value.ResetSpawnTimer(playerIdentity);
		}
	}

	public void ResetSpawnTimer(PlayerIdentity playerIdentity)
	{
		if (playerIdentity == this.Owner)
		{
			_nextRespawnAvailable = Time.time + RespawnCooldownTime;
			InvalidateServer();
		}
	}

	public string GetSpawnLabel() { return "Machines/Bed"; }
	public string GetSpawnOptionFormat() { return "UI/Spawn Window/Spawn At Owned Point"; }
	public void InvalidateMarker() { }
	#endregion ISpawnPoint

	public bool Buyback()
	{
		var timeToSpawn = _nextRespawnAvailable - Time.time;
		if (timeToSpawn <= 0)
			return false;//spawn is available, no purchasing needed

		var cost = CalculateBuybackCost(timeToSpawn);
		if(!_storage.HasItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, cost))
		{
			return false;
		}
		
		_storage.ConsumeItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, cost);
		// A deadline of zero is always in the past, so the bed becomes available at once.
		_nextRespawnAvailable = 0;
		return true;
	}

	public static int CalculateBuybackCost(float timeLeft)
	{
		if (0 >= timeLeft)
			return 0;
		// About one amber for every 8 seconds left, with a minimum of 1. For example, 90 s gives
		// 11.25, which rounds to 11, and 3 s gives 0, which is raised to 1.
		return Mathf.Max(1, Mathf.RoundToInt(timeLeft / 8.0f));
	}

	public int GetAmberStocks()
	{
		return _storage.CountItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem);
	}
}
