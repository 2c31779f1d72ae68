/*
 * Lets the player place one personal marker by right-clicking the map. The click is converted to a
 * world position, and a single reused MapMarkerData is moved there and registered again with
 * MapManagerClient. A click that yields a NaN position removes the marker.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[SDKScript]

public class MapWindowClientMarkerManager : MonoBehaviour,IPointerDownHandler {
    public MapWindow Window;
    public GameObject ClientMarkerPrefab;

    MapMarkerData _data;

    public void OnPointerDown(PointerEventData eventData) {
        if (eventData.button != PointerEventData.InputButton.Right) { return;}
        Vector3 worldPos = Window.MapContainer.ScreenPosToWorldPos(eventData.position);

        if (worldPos.IsNan()) {
            TearDown();
            return;
        }
        if (_data == null) {
            _data = new MapMarkerData();
        }
        _data.Prefab = ClientMarkerPrefab;
        _data.Position = worldPos;

        var mapManager = Singleton<MapManagerClient>.Instance;
        mapManager.RegisterClientsideMarker(_data);
    }

    private void TearDown() {
        if (_data != null) {
            var mapManager = Singleton<MapManagerClient>.Instance;
            mapManager.DeregisterClientsideMarker(_data);
            _data = null;
        }
    }

    public MapMarkerData GetMarkerData() {
        return _data;
    }
}
