/*
 * Holds the client's copy of its own vehicle claims, keyed by view ID number and filled only from
 * the server's sync message. Invalidate asks the server for a full resync. Unclaim and
 * SetDestroyTrigger send a view ID to the matching server RPCs. The server replies with a new full
 * sync or a destroy time for one entry, and OnSyncReceived fires after each full sync so listeners
 * can refresh.
 */
using System;
using System.Collections.Generic;
using uLink;
using UnityEngine;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

/// <summary>
/// Client wrapper, let's the client know what vehicles it owns
/// </summary>
public class VehicleOwnershipManagerClient : Singleton<VehicleOwnershipManagerClient> {
	// Members
	private Dictionary<int, VehicleOwnershipClientData> _ownership = new Dictionary<int, VehicleOwnershipClientData>();
	/// <summary>
	/// Invoked after _ownership has been rebuilt. When it is null, nothing is notified.
	/// </summary>
	public Action OnSyncReceived;

	#region API
	public void Invalidate() {
		this.RPC("RPCRequestClientSyncVehicleOwnership", RPCMode.Server);
	}

	/// <summary>
	/// Returns the stored dictionary itself, which is cleared and refilled on each sync, so holders
	/// see later changes.
	/// </summary>
	public Dictionary<int, VehicleOwnershipClientData> GetOwnedVehicles() {
		return _ownership;
	}
	#endregion

	#region RPCs and Utilities
	[RPC]
	public void RPCSyncClaimedVehicleOwnership(BitStream stream) {
		if(!Network.isClient) {
			Debug.LogError("This should never be called on the server!", this);
			return;
		}
		_ownership.Clear();
		byte length = stream.ReadByte();
		for(int i = 0; i < length; i++) {
			HNetworkViewID viewID = stream.ReadHNetworkViewID();

			string typeKey = stream.ReadString();
			bool dead = stream.ReadBoolean();
			float destroyTime = -1f;
			if(!dead) {
				destroyTime = stream.ReadSingle();
			}

			VehicleOwnershipClientData data = new VehicleOwnershipClientData {
				TypeKey = typeKey,
				Dead = dead,
				SelfDestructTime = destroyTime
			};
			_ownership.Add(viewID.Id, data);
		}
		if(OnSyncReceived != null) {
			OnSyncReceived();
		}
	}

	/// <summary>
	/// An unknown ID only logs a warning and the request is still sent. The server decides whether
	/// the sender owns the vehicle.
	/// </summary>
	public void Unclaim(int viewID) {
		if(!_ownership.ContainsKey(viewID)) {
			Debug.LogWarningFormat("Vehicle @ viewID {0} is not owned by you!", viewID.ToString());
		}
		
		var lease = HNetworkManager.Instance.BitStreamPool.GetBufferedRPCLease(564322);
		// Safe
		HNetworkViewID safeViewId = new HNetworkViewID(viewID);

		// Write
		lease.Stream.WriteHNetworkViewID(safeViewId);
		RPCS("RPCUnclaimVehicleOwnership", RPCMode.Server, true, lease);
	}

	/// <summary>
	/// Unlike Unclaim, this refuses locally when the view ID isn't in the last sync.
	/// </summary>
	public void SetDestroyTrigger(int viewID) {
		if(!_ownership.ContainsKey(viewID)) {
			Debug.LogErrorFormat("Trying to trigger destruction of unowned vehicle @ viewID {0}, ignoring", viewID);
			return;
		}
		var lease = HNetworkManager.Instance.BitStreamPool.GetNonBufferedRPCLease();

		HNetworkViewID safeView = new HNetworkViewID(viewID);
		lease.Stream.WriteHNetworkViewID(safeView);
		RPCS("RPCSetDestroyTrigger", NetworkPlayer.server, false, lease);
	}

	[RPC]
	public void RPCSyncDestroyTime(BitStream stream, NetworkMessageInfo info) {
		HNetworkViewID id = stream.ReadHNetworkViewID();
		VehicleOwnershipClientData ownership;
		if(!_ownership.TryGetValue(id.Id, out ownership)) {
			Debug.LogWarningFormat("Received RPCSyncDestroyTime for unowned vehicle @ viewID {0}", id.Id);
			return;
		}
		ownership.SelfDestructTime = stream.ReadSingle();
	}

	/// <summary>
	/// Editor context menu that logs every stored entry with its alive or dead status and its
	/// timer.
	/// </summary>
	[ContextMenu("Dump local ownership")]
	private void DumpOwnership() {
		string output = string.Format("Dumping local ownership of {0} vehicles", _ownership.Count);
		foreach(var pair in _ownership) {
			output += string.Format("\n\tviewID:{0} Status:{1} SelfDestructTimer:{2}", pair.Key, !pair.Value.Dead ? "Alive" : "Dead", pair.Value.SelfDestructTime);
		}
		Debug.Log(output);
	}
	#endregion
}
