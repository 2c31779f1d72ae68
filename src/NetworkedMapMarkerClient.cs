/*
 * Client half of a networked map marker. The InitialData RPC fills MarkerData and creates its map
 * entry, plus a compass entry when ShowInCompass is set. Later RPCs update the data and invalidate
 * those entries, and OnNetDestroy removes them using the same MarkerData instance as the key.
 */
using UnityEngine;
using uLink;

[SDKScript]
public class NetworkedMapMarkerClient : HurtMonoBehavior
{
    private MapComponentMarker _mapComponent;
    private MapComponentMarker _compassComponent;

    public MapMarkerData MarkerData = new MapMarkerData();

    private MapWindow _window;
    private MapComponentMarker _mapComponentMarker;

    public void Awake()
    {
        _window = WindowManager.GetWindow<MapWindow>(false);
    }

    private void OnNetInstantiate()
    {
    }

    [RPC]
    public void InitialData(BitStream stream)
    {
        // Reads the static fields and then the infrequent ones, the same order in which
        // NetworkedMapMarkerServer.SendInitialData writes them.
        MarkerData.ReadStatic(stream);
        MarkerData.ReadInfrequent(stream);

        // Position and rotation come from this object's transform rather than from the stream.
        MarkerData.Position = transform.position;
        MarkerData.Rotation = transform.rotation.eulerAngles;

        _mapComponent = _window.ComponentManager.CreateMapMarkerComponent(MarkerData);
        if (MarkerData.ShowInCompass)
        {
            _compassComponent = _window.Compass.CreateMapMarkerComponent(MarkerData);
        }
    }

    [RPC]
    public void PositionUpdate(BitStream stream)
    {
        MarkerData.ReadPosition(stream);
        _mapComponent.InvalidatePosition();
        if (_compassComponent != null)
        {
            _compassComponent.InvalidatePosition();
        }
    }

    [RPC]
    public void InfrequentUpdate(BitStream stream)
    {
        MarkerData.ReadInfrequent(stream);
        if (_mapComponent != null)
        {
            _mapComponent.InvalidateAll();
        }
        if (_compassComponent != null)
        {
            _compassComponent.InvalidateAll();
        }
    }

    private void UpdateFull(BitStream stream)
    {
        MarkerData.ReadInfrequent(stream);

        if (_mapComponent != null)
        {
        }
    }

    public void OnNetDestroy()
    {
        _window.ComponentManager.DestroyMapMarkerComponent(MarkerData);
        // The compass entry is removed only while ShowInCompass is still set, which mirrors the
        // condition used when it was created.
        if (MarkerData.ShowInCompass)
        {
            _window.Compass.DestroyMapMarkerComponent(MarkerData);
        }
    }
}
