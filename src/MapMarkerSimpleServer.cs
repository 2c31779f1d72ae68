/*
 * Registers MarkerData with MapManagerServer on Awake, enable and network instantiation, and
 * deregisters it on disable, destroy and network destroy. It has no mode choice, no server check
 * and no registered flag.
 */
using UnityEngine;

public class MapMarkerSimpleServer:MonoBehaviour {
    public MapMarkerData MarkerData = new MapMarkerData();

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
        Singleton<MapManagerServer>.Instance.RegisterMarker(MarkerData);
    }

    public void TryUnRegister() {
        Singleton<MapManagerServer>.Instance.DeregisterMarker(MarkerData);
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
}
