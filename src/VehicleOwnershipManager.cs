/*
 * Tracks on the server which player has claimed which vehicle, using two maps kept in step: player
 * to list of claimed vehicles, and vehicle back to its claimant. Claim takes an amber cost from
 * the player's storage unless the claim is free, drops any earlier claim of the same vehicle type,
 * and then marks the vehicle owned; Unclaim reverses both maps. After each change, the owner's
 * full claim list is serialized and sent to that player alone. Clients use the RPCs here to
 * request a resync, release a vehicle, or start a vehicle's destroy timer.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <summary>
/// Server only, manages vehicle ownership object
/// </summary>
public class VehicleOwnershipManager : Singleton<VehicleOwnershipManager> {
	// Constants
	public const float VEHICLE_RECLAIM_TIME = 2700f;

	// Members
	private Dictionary<PlayerIdentity, List<VehicleOwnership>> _ownershipLookup;
	/// <summary>
	/// Reverse index of _ownershipLookup: Claim and Unclaim add and remove a vehicle in both maps
	/// together, so a vehicle key here appears in its claimant's list.
	/// </summary>
	private Dictionary<VehicleOwnership, PlayerIdentity> _ownerLookup;

	#region Singleton
	/// <summary>
	/// Both maps are created here, so no API call can run before Awake.
	/// </summary>
	public override void Awake() {
		base.Awake();
		_ownerLookup = new Dictionary<VehicleOwnership, PlayerIdentity>();
		_ownershipLookup = new Dictionary<PlayerIdentity, List<VehicleOwnership>>();
	}
	#endregion

	#region API
	/// <summary>
	/// Null input, an already claimed vehicle, or a vehicle with no type returns false before
	/// anything is charged or stored. The player's list is created before payment is taken, so a
	/// failed payment still leaves an entry for the player. HasClaim treats that entry as no claim.
	/// </summary>
	public bool Claim(PlayerIdentity identity, VehicleOwnership vehicle, bool freeClaim = false) {
		if(identity == null || vehicle == null) {
			Debug.LogError("Error claiming vehicle!");
			return false;
		}
		if(_ownerLookup.ContainsKey(vehicle)) {
			Debug.LogError("Vehicle was already claimed!");
			return false;
		}
		if(string.IsNullOrEmpty(vehicle.VehicleType)) {
			Debug.LogErrorFormat(vehicle, "Couldn't determine vehicle type of {0}", vehicle.name);
			return false;
		}
		List<VehicleOwnership> claims;
		// Create container first
		if(!_ownershipLookup.TryGetValue(identity, out claims)) {
			claims = new List<VehicleOwnership>();
			_ownershipLookup.Add(identity, claims);
		}
		int amount = vehicle.StatManager.AmberInsuranceCost;
		var amberItem = Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem;
		if(!freeClaim) {
			// The result is used as the part not consumed. Any non-zero value gives back amount -
			// amountChange and fails the claim. For example, with a cost of 10 and 4 not taken, 6
			// amber items are returned.
			int amountChange = InventoryUtilities.ConsumeItem(identity.ConnectedSession.WorldPlayerEntity.Storage, amberItem, amount);
			// Something went wrong and need to refund
			if(amountChange != 0) {
				var returnCost = Singleton<GlobalItemManager>.Instance.CreateItem(Singleton<RuntimeAssetManager>.Instance.RefList.AmberItem, amount - amountChange);
				identity.ConnectedSession.WorldPlayerEntity.Storage.GiveItemServer(returnCost);
				Debug.LogWarningFormat("Failed to consume amber cost on claim for {0} by {1} {2}", vehicle.VehicleType, identity.Name, identity.SteamId.m_SteamID.ToString());
				return false;
			}
		}
		// Check if existing claims are a conflict and drop them
		for(int i = 0; i < claims.Count; i++) {
			if(claims[i].VehicleType == vehicle.VehicleType) {
				VehicleOwnership conflict = claims[i];
				Unclaim(conflict);
				// Found it, bail from loop
				break;
			}
		}
		claims.Add(vehicle);
		_ownerLookup.Add(vehicle, identity);
		vehicle.SetOwner(identity);
		var statManager = RefTrackedBehavior<VehicleStatManager>.GetByTransform(vehicle.transform);
		statManager.Owned = true;

		SyncClaimedVehicleOwnership(identity);
		return true;
	}

	/// <summary>
	/// Vehicles that aren't in _ownerLookup are ignored. Otherwise the vehicle is removed from its
	/// owner's list and from the reverse map, the stat manager runs its unclaim handling, the
	/// vehicle's owner is cleared, and the former owner is resynced. The player's list stays in the
	/// map even when it becomes empty.
	/// </summary>
	public void Unclaim(VehicleOwnership vehicle) {
		if(!_ownerLookup.ContainsKey(vehicle)) {
			return;
		}

		var claims = _ownershipLookup[_ownerLookup[vehicle]];
		claims.Remove(vehicle);
		_ownerLookup.Remove(vehicle);
		vehicle.StatManager.OnUnclaim();
		// Must be read before SetOwner(null) on the next line clears it, or the sync would have no
		// one to go to.
		var identity = vehicle.GetOwner();
		vehicle.SetOwner(null);
		SyncClaimedVehicleOwnership(identity);
	}

	/// <summary>
	/// A player with an entry but an empty list, such as after releasing their last vehicle, counts
	/// as having no claim.
	/// </summary>
	public bool HasClaim(PlayerIdentity identity) {
		List<VehicleOwnership> claims;
		if(!_ownershipLookup.TryGetValue(identity, out claims)) {
			return false;
		}
		return claims != null && claims.Count > 0;
	}

	/// <summary>
	/// Returns null both for a null identity and for a player who has never had an entry. Otherwise
	/// it returns the list object stored in the map, so edits to it change the manager's state.
	/// </summary>
	public List<VehicleOwnership> GetClaims(PlayerIdentity identity) {
		if(identity == null) {
			Debug.LogError("VehicleOwnershipManager.GetClaims() called for null identity");
			return null;
		}
		List<VehicleOwnership> claims;
		_ownershipLookup.TryGetValue(identity, out claims);
		return claims;
	}

	/// <summary>
	/// An unclaimed vehicle yields an empty string rather than null.
	/// </summary>
	public string GetClaimant(VehicleOwnership vehicle) {
		if(!_ownerLookup.ContainsKey(vehicle)) {
			return string.Empty;
		}
		return _ownerLookup[vehicle].Name;
	}
	#endregion

	#region RPCs and Utilities
	/// <summary>
	/// Lets a client ask for a fresh copy of its claims, for example through the client's
	/// Invalidate. Senders with no known identity are ignored.
	/// </summary>
	[RPC]
	public void RPCRequestClientSyncVehicleOwnership(NetworkMessageInfo info) {
		if(!Network.isServer) {
			Debug.LogError("This should never be called on the client!", this);
			return;
		}
		var identity = GameManager.Instance.GetIdentity(info.sender);
		if(identity == null) {
			return;
		}
		SyncClaimedVehicleOwnership(identity);
	}

	/// <summary>
	/// Layout: a byte count, then for each claim its view ID, its type string, a dead flag and,
	/// only when alive, the destroy time. The client's RPCSyncClaimedVehicleOwnership reads fields
	/// in this same order. A player with no entry gets a count of 0, which empties the client's
	/// copy.
	/// </summary>
	private void SyncClaimedVehicleOwnership(PlayerIdentity identity) {
		// Player is no longer here, couldn't find identity
		if(identity.ConnectedSession == null) {
			return;
		}
		var lease = HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(897651);
		List<VehicleOwnership> claims;
		if(_ownershipLookup.TryGetValue(identity, out claims)) {
			// The count is cast to a byte, so it carries values from 0 to 255.
			lease.Stream.WriteByte((byte)claims.Count);
			for(int i = 0; i < claims.Count; i++) {
				lease.Stream.WriteHNetworkViewID(claims[i].networkView.ViewID);
				lease.Stream.WriteString(claims[i].VehicleType);
				// Don't write destroy time for vehicles we aren't going to call RPCDestructionTimerSet on
				bool destroyed = claims[i].StatManager.Dead;
				lease.Stream.WriteBoolean(destroyed);
				if(!destroyed) {
					lease.Stream.WriteSingle(claims[i].ClaimedDestroyTime);
				}
			}
		} else {
			lease.Stream.WriteByte(0);
		}

		RPCS("RPCSyncClaimedVehicleOwnership", identity.ConnectedSession.Player, true, lease);
	}

	/// <summary>
	/// Only the player that the vehicle itself reports as owner may release it. Unclaim then
	/// ignores vehicles that are missing from the map.
	/// </summary>
	[RPC]
	public void RPCUnclaimVehicleOwnership(BitStream stream, NetworkMessageInfo info) {
		if(!Network.isServer) {
			Debug.LogError("This should never be called on the client!", this);
			return;
		}
		HNetworkViewID id = stream.ReadHNetworkViewID();
		HNetworkView myView = HNetworkManager.Instance.FindView(id);
		if(myView == null) {
			Debug.LogErrorFormat("RPCUnclaimVehicleOwnership couldn't find view @ ID: {0}", id.Id);
			return;
		}

		VehicleOwnership vehicle = myView.GetComponent<VehicleOwnership>();
		if(vehicle == null) {
			Debug.LogErrorFormat(myView, "Couldn't find vehicle on viewID {0}", id.Id);
			return;
		}

		var identity = GameManager.Instance.GetIdentity(info.sender);
		// Safety check
		if(identity != vehicle.GetOwner()) {
			Debug.LogErrorFormat(vehicle, "Vehicle {0} Unclaim called by non-owner {1} {2}", vehicle.name, identity.Name, identity.SteamId.m_SteamID.ToString());
			return;
		}

		Unclaim(vehicle);
	}

	/// <summary>
	/// Ownership is checked against _ownerLookup here. The first request starts the timer and tells
	/// the current driver; later requests keep that time. In every case that passes the check, the
	/// sender is sent the current destroy time.
	/// </summary>
	[RPC]
	public void RPCSetDestroyTrigger(BitStream stream, NetworkMessageInfo info) {
		if(!Network.isServer) {
			Debug.LogError("This should never be called on the client!", this);
			return;
		}
		HNetworkViewID id = stream.ReadHNetworkViewID();
		HNetworkView myView = HNetworkManager.Instance.FindView(id);
		if(myView == null) {
			Debug.LogErrorFormat("RPCUnclaimVehicleOwnership couldn't find view @ ID: {0}", id.Id);
			return;
		}

		VehicleOwnership vehicle = myView.GetComponent<VehicleOwnership>();
		if(vehicle == null) {
			Debug.LogErrorFormat(myView, "Couldn't find vehicle on viewID {0}", id.Id);
			return;
		}

		var identity = GameManager.Instance.GetIdentity(info.sender);
		// Safety check
		if(!_ownerLookup.ContainsKey(vehicle) || _ownerLookup[vehicle] != identity) {
			Debug.LogErrorFormat(vehicle, "{0} {1} trying to destroy vehicle {2} without claim", identity.Name, identity.SteamId.m_SteamID.ToString(), vehicle.name);
			return;
		}

		// This is the first we heard of this, send RPCDestructionTimerSet to driver
		if(vehicle.ClaimedDestroyTime < 0f) {
			vehicle.ClaimedDestroyTime = (float)NetworkTime.serverTime + VEHICLE_RECLAIM_TIME;
			var driver = vehicle.StatManager.GetDriver();
			if(driver != null) {
				var driverView = driver.HNetworkView();
				if(driverView != null) {
					vehicle.RPC("RPCDestructionTimerSet", driverView.Owner);
				}
			}
		}
		var lease = HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(156521);
		lease.Stream.WriteHNetworkViewID(vehicle.networkView.ViewID);
		lease.Stream.WriteSingle(vehicle.ClaimedDestroyTime);
		RPCS("RPCSyncDestroyTime", info.sender, true, lease);
	}

	/// <summary>
	/// Editor context menu that logs each player with the name and view ID of every vehicle they
	/// hold.
	/// </summary>
	[ContextMenu("Dump Vehicle Ownership")]
	private void DumpOwnership() {
		foreach(var pair in _ownershipLookup) {
			string final = string.Format("{0}\t{1}", pair.Key.Name, pair.Key.SteamId.m_SteamID.ToString());
			for(int i = 0; i < pair.Value.Count; i++) {
				final += string.Format("\n\t{0}\t{1}", pair.Value[i].name, pair.Value[i].networkView.viewID.ToString());
			}
			Debug.Log(final);
		}
	}
	#endregion
}
