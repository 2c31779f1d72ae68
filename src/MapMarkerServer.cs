/*
 * Server counterpart of MapMarkerClient, using the same late-update sync of offset position,
 * rotation and active state. Registration goes to MapManagerServer, which spawns a
 * NetworkedMapMarkerServer for the data. Unlike the client version, disabling deregisters at once
 * instead of waiting for the late update.
 */
using UnityEngine;
using Network = uLink.Network;

[SDKScript(Full = true)]

public class MapMarkerServer : HurtMonoBehavior,ILateUpdateCallback {
    public MapMarkerData Data = new MapMarkerData();
    public Vector2 RandomVariance = Vector3.zero;

    bool _isRegistered = false;

    Vector3 _calculatedVariance = Vector3.zero;

    void OnNetInstantiate() {
        Data.ExpireTime = -1;
        _isRegistered = false;
        // Non-server peers drop the component, leaving registration to the server.
        if (!Network.isServer) {
            Destroy(this);
        }
        RecalculateRandomness();
    }

    void OnEnable() {
        RecalculateRandomness();
        Invalidate();
    }

    void OnDisable() {
        if (!Singleton<GameManager>.HasInstance()) { return; }
        TryUnregister();
    }

    public void Invalidate() {
        Singleton<LoadBalancer>.Instance.RegisterForLateUpdate(this);
    }

    public void RecalculateRandomness() {
        var variance = Random.insideUnitCircle;
        // RandomVariance (10, 4) with a unit-circle sample (0.5, -0.5) gives an offset of (5, 0,
        // -2).
        _calculatedVariance = Vector2.Scale(RandomVariance, variance).x0z();
    }

    public void FireLateUpdate() {
        // Variance is applied in x and z; only x and z are sent to clients.
        Data.Position = transform.position + _calculatedVariance;
        Data.Rotation = transform.rotation.eulerAngles;
        
        if (!gameObject.activeInHierarchy ) {
            TryUnregister();
        }
        if (gameObject.activeInHierarchy) {
            TryRegister();
        }
    }

    void OnDestroy() {
        TryUnregister();
    }

    void OnNetDestroy() {
        TryUnregister();
    }

    public void TryUnregister() {
        if (_isRegistered) {
            Singleton<MapManagerServer>.Instance.DeregisterMarker(Data);
            _isRegistered = false;
        }
    }

    public void TryRegister() {
        if (!_isRegistered) {
            Singleton<MapManagerServer>.Instance.RegisterMarker(Data);
            _isRegistered = true;
        }
    }
}
