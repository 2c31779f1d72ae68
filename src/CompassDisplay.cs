/*
 * Keeps a compass strip of markers, one per MapMarkerData, taken from the shared object pool and
 * parented under Container. Each frame every marker's anchored position is recomputed from its
 * world position by WorldToCompassPosition, which turns the signed angle between the camera's
 * facing and the direction to a point into a horizontal offset. Markers go back to the pool when
 * removed or when the compass is destroyed.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[SDKScript]
public class CompassDisplay : HurtMonoBehavior
{
    public MapWindow Window;
    public RectTransform Container;
    public float AngleDiff = 120;
    public float Width = 400;

    private CharacterMotorSimple _characterMotor;
    private Dictionary<MapMarkerData, MapComponentMarker> _markerLookup = new Dictionary<MapMarkerData, MapComponentMarker>();

    public void Awake()
    {
        _characterMotor = GameManagerUtilities.PlayerComponent<CharacterMotorSimple>();
    }

    public MapComponentMarker CreateMapMarkerComponent(MapMarkerData data)
    {
        MapComponentMarker marker;
        // A repeat request for the same data reuses the existing marker and refreshes it, so the
        // lookup never holds two markers for one data.
        if (_markerLookup.TryGetValue(data, out marker))
        {
            marker.InvalidateAll();
            return marker;
        }

        var markerObject = Singleton<GameObjectPool>.Instance.GetPooledObject(data.Prefab);
        marker = markerObject.GetComponent<MapComponentMarker>();
        markerObject.transform.SetParent(Container);
        (marker as SlowUpdater).enabled = true;
        // The true flag selects compass scaling; the map-based placement SetData applies is
        // overwritten here every Update.
        marker.SetData(Window, data, true);

        _markerLookup[data] = marker;
        return marker;
    }

    public void DestroyMapMarkerComponent(MapMarkerData data)
    {
        MapComponentMarker marker;
        if (!_markerLookup.TryGetValue(data, out marker))
        {
            Debug.LogWarning("Map marker not active");
            return;
        }

        _markerLookup.Remove(data);
        Singleton<GameObjectPool>.Instance.ReturnObject(marker.gameObject);
    }

    private void CleanUp()
    {
        // Keys are copied first because DestroyMapMarkerComponent removes entries, and changing a
        // dictionary while enumerating it throws.
        foreach (var key in _markerLookup.Keys.ToArray())
        {
            DestroyMapMarkerComponent(key);
        }
        _markerLookup.Clear();
    }

    public void OnDestroy()
    {
        CleanUp();
    }

    public Vector2 WorldToCompassPosition(Vector3 worldPosition)
    {
        // The player may not exist yet at Awake, so the motor lookup is retried here.
        if (_characterMotor == null)
        {
            _characterMotor = GameManagerUtilities.PlayerComponent<CharacterMotorSimple>();
        }

        var flatPosition = worldPosition.xz().x0z(0);
        var camRot = _characterMotor.RefCache.PlayerCamera.SimData.CamRotationWorldSpace;
        var playerPos = _characterMotor.transform.position;
        var a = (camRot*Vector3.forward).Flatten().normalized;
        var b = (flatPosition - playerPos.Flatten()).normalized;
        // Vector3.Angle gives 0 to 180 degrees, and the sign of the cross product's y makes
        // targets on one side negative. With AngleDiff 120 and Width 400, a target 60 degrees off
        // gives x = 60/120*400 = 200; larger angles are not clamped.
        var angle = Vector3.Angle(a, b)*(Vector3.Cross(a, b).y < 0 ? -1 : 1);
        return new Vector2(angle/AngleDiff*Width, 0);
    }

	public void Update()
	{
	    if (_characterMotor == null)
	    {
	        _characterMotor = GameManagerUtilities.PlayerComponent<CharacterMotorSimple>();
	        return;
	    }

        foreach (var mapMarkerComponent in _markerLookup)
        {
            var marker = mapMarkerComponent.Value;
            marker.RectTransform.anchoredPosition = WorldToCompassPosition(marker.WorldPosition);
        }
	}
}
