/*
 * Server registry from each marker's data to the networked marker spawned for it. Registering
 * spawns a marker unless a live one already exists. Deregistering removes the entry and queues the
 * networked object, which is network-destroyed on the next late update from the LoadBalancer.
 */
using System.Collections.Generic;
using UnityEngine;
using Network = uLink.Network;

public class MapManagerServer :Singleton<MapManagerServer>, ILateUpdateCallback {

    public Dictionary<MapMarkerData, NetworkedMapMarkerServer> _markerLookup = new Dictionary<MapMarkerData, NetworkedMapMarkerServer>();
    HashSet<NetworkedMapMarkerServer> _destroyQueue = new HashSet<NetworkedMapMarkerServer>();


    public void RegisterMarker(MapMarkerData data) {
        if (!Network.isServer) {
            Debug.LogError("Register marker should only be called on the server");
            return;
        }

        // A repeat registration is skipped only while the existing marker's network view still
        // validates; otherwise a fresh marker replaces the entry.
        if (_markerLookup.ContainsKey(data) && data.NetworkObject != null 
            && Singleton<HNetworkManager>.Instance.ValidateView(data.NetworkObject.networkView)) {
            return;
        }

        _markerLookup[data] = NetworkedMapMarkerServer.InstantiateMarker(data);
    }

    public void DeregisterMarker(MapMarkerData data) {
        if (Network.isClient) {
            Debug.LogError("Deregister marker should only be called on the server");
            return;
        }

        NetworkedMapMarkerServer mapMarker;
        if (!_markerLookup.TryGetValue(data, out mapMarker)) {
            return;
        }

        data.NetworkObject = null;
        _markerLookup.Remove(data);
        // The HashSet keeps a marker that is queued twice from being destroyed twice.
        _destroyQueue.Add(mapMarker);
        Singleton<LoadBalancer>.Instance.RegisterForLateUpdate(this);
    }

    public void FireLateUpdate() {
        foreach (var networkedMapMarkerServer in _destroyQueue) {
            Singleton<HNetworkManager>.Instance.NetDestroy(networkedMapMarkerServer.networkView);
        }
        _destroyQueue.Clear();
    }
}
