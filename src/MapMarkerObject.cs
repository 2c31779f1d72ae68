/*
 * Registers a placed object's marker with the manager chosen by InvalidationMode. Client mode
 * registers with MapManagerClient on non-server peers, and the other three modes register with
 * MapManagerServer on the server. Registration is tried on Awake, OnEnable and network
 * instantiation, and it is undone on disable, destroy and network destroy. The Invalidate methods
 * push changes: Client mode re-registers locally, while on the server the networked marker resends
 * its position, infrequent data or player authorisation.
 */
using UnityEngine;
using Network = uLink.Network;

[SDKScript(Full = true)]

public class MapMarkerObject: HurtMonoBehavior {

	public enum ENetworkInvalidationMode {
		ServerNetworked,
		ServerLevel,
		Client,
		Managed
	}

	[Header("Networking Behaviour")]
	public ENetworkInvalidationMode InvalidationMode;

	public MapMarkerData Data = new MapMarkerData();


	protected virtual void OnNetInstantiate() {
		TryRegister();
	}

	protected virtual void OnEnable() {
		TryRegister();
	}

	public void Awake() {
		TryRegister();
	}

	public void TryRegister() {
		// This is the only place this class copies the transform into Data; InvalidatePosition
		// sends Data.Position as it stands.
		Data.Position = transform.position;

		if (InvalidationMode == ENetworkInvalidationMode.Client && !Network.isServer) {
			Singleton<MapManagerClient>.Instance.RegisterClientsideMarker(Data);
		}

		if (Network.isServer &&
			(InvalidationMode == ENetworkInvalidationMode.ServerNetworked 
			|| InvalidationMode == ENetworkInvalidationMode.Managed
			|| InvalidationMode == ENetworkInvalidationMode.ServerLevel))
        { 
			Singleton<MapManagerServer>.Instance.RegisterMarker(Data);
		}
	}

	public void TryUnRegister() {
		if (InvalidationMode == ENetworkInvalidationMode.Client && !Network.isServer) {
			Singleton<MapManagerClient>.Instance.DeregisterClientsideMarker(Data);
		}

		if (Network.isServer &&
			(InvalidationMode == ENetworkInvalidationMode.ServerNetworked 
			|| InvalidationMode == ENetworkInvalidationMode.Managed 
			|| InvalidationMode == ENetworkInvalidationMode.ServerLevel))
        { 
			Singleton<MapManagerServer>.Instance.DeregisterMarker(Data);
		}
	}

	protected virtual void OnDisable() {
		TryUnRegister();
	}

	protected virtual void OnNetDestroy() {
		TryUnRegister();
	}

	protected virtual void OnDestroy() {
		TryUnRegister();
	}

	
	public void InvalidatePosition() {
		if (InvalidationMode == ENetworkInvalidationMode.Client) {
			// Client mode refreshes by registering the same data again.
			Singleton<MapManagerClient>.Instance.RegisterClientsideMarker(Data);
		}

		if (!Network.isServer) {
			return;
		}

		if (Data.NetworkObject != null) {
			Data.NetworkObject.InvalidatePosition();
		}
	}

	public void InvalidateInfrequent() {
		if (InvalidationMode == ENetworkInvalidationMode.Client) {
			Singleton<MapManagerClient>.Instance.RegisterClientsideMarker(Data);
		}

		if (!Network.isServer) {
			return;
		}

		if (Data.NetworkObject != null) {
			Data.NetworkObject.InvalidateInfrequent();
		}
	}



	public void InvalidateAuth() {
		if (!Network.isServer) {
			return;
		}

		if (Data.NetworkObject != null) {
			Data.NetworkObject.InvalidatePlayerAuth();
		}
	}
}
