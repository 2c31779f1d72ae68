/*
 * Holds a vehicle's owner and answers claim-related RPCs on the server. OnNetInstantiate registers
 * the vehicle's map marker and points it at this transform, and OnNetDestroy unclaims the vehicle
 * and deregisters the marker. Clients can request a sync, a claim or a timer reset; the last two
 * require authority from VehicleStatManager, and the sync reply carries the owner name and a
 * destroy time. The owner's Steam ID is saved, and loading either re-claims the vehicle or
 * destroys it a second later.
 */
using System;
using Steamworks;
using UnityEngine;
using uLink;

public class VehicleOwnership : HurtMonoBehavior, IComponentSerializable
{
	private VehicleStatManager _statManager;

	[LocalizationKey]
	public string VehicleType;

	[NonSerialized]
	protected PlayerIdentity _owner;

	public MapMarkerData MarkerData;

	/// <summary>
	/// Reset to -1 on instantiation and sent to clients unchanged for claimed vehicles.
	/// </summary>
	[NonSerialized]
	public float ClaimedDestroyTime = -1f;

	public VehicleStatManager StatManager => _statManager;

	private void Awake()
	{
		_statManager = GetComponent<VehicleStatManager>();
		if (_statManager == null)
		{
			UnityEngine.Debug.LogErrorFormat(this, "{0}.VehicleOwnership couldn't find VehicleStatManager", base.name);
		}
	}

	public void OnNetInstantiate()
	{
		ClaimedDestroyTime = -1f;
		Singleton<MapManagerServer>.Instance.RegisterMarker(MarkerData);
		MarkerData.NetworkObject.TrackedTransform = base.transform;
	}

	public void OnNetDestroy()
	{
		Singleton<VehicleOwnershipManager>.Instance.Unclaim(this);
		Singleton<MapManagerServer>.Instance.DeregisterMarker(MarkerData);
	}

	[uLink.RPC]
	public void RPCRequestClientSync(uLink.NetworkMessageInfo info)
	{
		if (!uLink.Network.isServer)
		{
			UnityEngine.Debug.LogError("This should never be called on the client!", this);
			return;
		}
		BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		lease.Stream.WriteString((_owner == null) ? string.Empty : _owner.Name);
		if (_owner == null)
		{
			// For unclaimed vehicles, sends the server time at which DestroyTimer reaches
			// UnclaimedDestroyTime. A limit of 3600, a timer of 600 and a server time of 1000 give
			// 4000.
			lease.Stream.WriteSingle(VehicleStatManager.UnclaimedDestroyTime - StatManager.DestroyTimer + (float)uLink.NetworkTime.serverTime);
		}
		else
		{
			lease.Stream.WriteSingle(ClaimedDestroyTime);
		}
		// The reply goes only to the requesting sender.
		RPCS("RPCSyncClaimed", info.sender, true, lease);
	}

	[uLink.RPC]
	public void RPCToggleClaim(uLink.NetworkMessageInfo info)
	{
		if (!uLink.Network.isServer)
		{
			UnityEngine.Debug.LogError("This should never be called on the client!", this);
			return;
		}
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
		if (identity == null)
		{
			return;
		}
		if (!StatManager.HasAuthority(info.sender))
		{
			UnityEngine.Debug.LogError("Client trying to do something they're not allowed! 39");
			return;
		}
		// Only claims, never unclaims; an owned vehicle just triggers an alert.
		if (_owner != null)
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Already Owned", info.sender);
			return;
		}
		// The sender must hold AmberInsuranceCost amber to claim.
		if (!identity.ConnectedSession.WorldPlayerEntity.Storage.HasItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, StatManager.AmberInsuranceCost))
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("UI/Vehicles/Missing Claim Cost", info.sender);
			return;
		}
		if (!Singleton<VehicleOwnershipManager>.Instance.Claim(identity, this, false))
		{
			UnityEngine.Debug.LogWarning("Failed to claim vehicle when we should have succeeded");
			return;
		}
		// A newly claimed vehicle is released from the spawn director.
		if (LevelSingleton<SpawnDirector>.LevelInstance != null)
		{
			LevelSingleton<SpawnDirector>.LevelInstance.TryReleaseSpawnedObject(base.gameObject);
		}
	}

	[uLink.RPC]
	public void RPCResetDestroyTimer(uLink.NetworkMessageInfo info)
	{
		if (!uLink.Network.isServer)
		{
			UnityEngine.Debug.LogError("This should never be called on the client!", this);
			return;
		}
		if (!StatManager.HasAuthority(info.sender))
		{
			UnityEngine.Debug.LogError("Client trying to do something they're not allowed! 40");
			return;
		}
		if (_owner != null)
		{
			UnityEngine.Debug.LogErrorFormat("RPCResetTimer called on {0} but it was claimed", base.name);
			return;
		}
		// Zeroes the timer, then resends the sync so the caller sees the new destroy time.
		StatManager.DestroyTimer = 0f;
		RPCRequestClientSync(info);
	}

	public void SerializeForSave(uLink.BitStream stream)
	{
		// 0 stands for no owner.
		stream.WriteUInt64((_owner == null) ? 0 : _owner.SteamId.m_SteamID);
	}

	public void DelayDestroy()
	{
		Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
	}

	public void DeSerializeForSave(uLink.BitStream stream)
	{
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(stream.ReadUInt64());
		// Claims with true while loading; a failed claim is logged as a duplicate.
		if (identity != null && !Singleton<VehicleOwnershipManager>.Instance.Claim(identity, this, true))
		{
			UnityEngine.Debug.LogError("Attempted to load multiple vehicle claims from save file!");
		}
		MarkerData.AuthorisedPlayers.Clear();
		if (identity != null)
		{
			MarkerData.AuthorisedPlayers.Add(identity);
		}
		else
		{
			// Invoke finds DelayDestroy by name, so renaming it breaks this call. An unowned
			// loaded vehicle is removed after a second.
			Invoke("DelayDestroy", 1f);
		}
	}

	[ContextMenu("Dump Ownership")]
	public void DumpOwnership()
	{
		if (_owner == null)
		{
			UnityEngine.Debug.Log("Unowned");
		}
		else
		{
			UnityEngine.Debug.LogFormat("Owner: {0} {1}", _owner.Name, _owner.SteamId.m_SteamID.ToString());
		}
	}

	public void SetOwner(PlayerIdentity ident)
	{
		_owner = ident;
		// Marker authorisation is replaced with just the owner, or emptied, and the cached
		// authorisation is invalidated.
		MarkerData.AuthorisedPlayers.Clear();
		if (ident != null)
		{
			MarkerData.AuthorisedPlayers.Add(ident);
		}
		if (MarkerData.NetworkObject != null)
		{
			MarkerData.NetworkObject.InvalidatePlayerAuth();
		}
	}

	public PlayerIdentity GetOwner()
	{
		return _owner;
	}
}
