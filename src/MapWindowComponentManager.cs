/*
 * Keeps the marker UI objects of one map window. Markers are pooled objects keyed by their
 * MapMarkerData, and other scalable elements register directly. All of them join one scalable
 * list, which Update re-scales whenever the map container's X scale changes. OnDestroy returns any
 * markers still registered to the pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SDKScript]
public class MapWindowComponentManager : HurtMonoBehavior
{
    public MapWindow Window;

    private float _lastZoom;

    private Dictionary<MapMarkerData, MapComponentMarker> _markerLookup = new Dictionary<MapMarkerData, MapComponentMarker>();
    private List<IMapMarkerScalable> _scalableChildren = new List<IMapMarkerScalable>();

    public MapComponentMarker CreateMapMarkerComponent(MapMarkerData data)
    {
        MapComponentMarker component;
        // A repeat call for data that is already registered refreshes and returns the existing
        // marker instead of taking another pooled object.
        if (_markerLookup.TryGetValue(data, out component))
        {
            component.InvalidateAll();
            return component;
        }
        var instance = Singleton<GameObjectPool>.Instance.GetPooledObject(data.Prefab);
        component = instance.GetComponent<MapComponentMarker>();
        instance.SetActive(true);
        instance.transform.SetParent(transform);
        component.SetData(Window, data, false, 1f);
        component.enabled = true;

        // The marker type must implement IMapMarkerScalable, or this explicit cast throws.
        _scalableChildren.Add((IMapMarkerScalable)component);

        _markerLookup[data] = component;
        return component;
    }

    public void AddLowLevelComponent(IMapMarkerScalable scalable)
    {
        _scalableChildren.Add(scalable);
    }

    public void RemoveLowLevelComponent(IMapMarkerScalable scalable)
    {
        _scalableChildren.Remove(scalable);
    }

    public void DestroyMapMarkerComponent(MapMarkerData data)
    {
        MapComponentMarker component;
        if (!_markerLookup.TryGetValue(data, out component))
        {
            Debug.LogWarning("Map marker not active");
            return;
        }
        _markerLookup.Remove(data);
        _scalableChildren.Remove((IMapMarkerScalable)component);
        Singleton<GameObjectPool>.Instance.ReturnObject(component.gameObject);
    }

    private void CleanUp()
    {
        // Keys are copied first because each destroy call removes from the dictionary during the
        // loop. The final Clear also drops low-level components that never went through the
        // lookup.
        var datas = _markerLookup.Keys.ToArray<MapMarkerData>();
        foreach (var item in datas)
        {
            DestroyMapMarkerComponent(item);
        }
        _scalableChildren.Clear();
    }

    public void OnDestroy()
    {
        CleanUp();
    }

    public void Update()
    {
        if (Window == null)
        {
            return;
        }

        var curZoom = Window.MapContainer.RectTransform.localScale.x;
        // _lastZoom starts at 0, so the first Update with a real scale re-scales everything. After
        // that, a change from 1 to 1.5 makes each child invalidate its scale.
        if (!Mathf.Approximately(curZoom, _lastZoom))
        {
            foreach (var scalable in _scalableChildren)
            {
                scalable.InvalidateScale();
            }
        }
        _lastZoom = curZoom;
    }
}
