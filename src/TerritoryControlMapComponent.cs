/*
 * Map overlay for one territory. It holds a world position, places itself on the map container
 * through WorldPosToViewportPos, and counter-scales against the container's zoom so it keeps the
 * same size on screen. Clan and state values arrive through UpdateData and go out through
 * UnityEvents to whatever UI is bound to them. Scroll, drag and press events over it are passed on
 * to the map, so the overlay does not block map navigation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class TerritoryControlMapComponent : HurtMonoBehavior, IMapMarkerScalable, IScrollHandler, IPointerDownHandler, IDragHandler, IBeginDragHandler
{
    public StringEvent EventSetClanName;
    public BoolEvent EventSetIsUnderAttack;
    public FloatEvent EventSetPointsAccumulator;
    public ColorEvent EventSetClanColor;
    public StringEvent EventSetClanTag;
    public BoolEvent EventSetHasLoot;

    [NonSerialized]
    public RectTransform RectTransform;

    CanvasGroup _canvasGroup;

    private MapWindow _window;
    private Vector3 _worldPos;

    public void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        // The overlay stays invisible until InvalidatePosition first runs with a window set.
        _canvasGroup.alpha = 0;
    }

    public void SetInitialData(MapWindow window, Vector3 position)
    {
        _worldPos = position;
        _window = window;
        InvalidateAll();
    }

    public void UpdateData(string clanName, string clanTag, Color clanClanColor, bool isUnderAttack, float pointsAccum, bool hasLoot)
    {
        EventSetClanName.SafeInvoke(clanName);
        EventSetIsUnderAttack.SafeInvoke(isUnderAttack);
        EventSetPointsAccumulator.SafeInvoke(pointsAccum);
        EventSetClanColor.SafeInvoke(clanClanColor);
        EventSetClanTag.SafeInvoke(clanTag);
        EventSetHasLoot.SafeInvoke(hasLoot);
    }

    public void InvalidateAll()
    {
        InvalidatePosition();
        InvalidateScale();
    }

    public void InvalidatePosition()
    {
        // Both invalidate methods return early while no window is set, which is the case before
        // SetInitialData.
        if (_window == null)
        {
            return;
        }
        transform.position = _window.MapContainer.WorldPosToViewportPos(_worldPos);

        _canvasGroup.alpha = 1;
        InvalidateScale();
    }

    public void InvalidateScale()
    {
        if (_window == null)
        {
            return;
        }

        var rect = RectTransform;
        // Inverse of the container's X scale: at a zoom of 2 the component gets 0.5, so it looks
        // the same size on screen.
        var scale = Vector3.one * (1f / _window.MapContainer.RectTransform.localScale.x);
        transform.localScale = scale;
        rect.localScale = scale;
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (_window != null)
        {
            _window.MapContainer.OnScroll(eventData);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_window == null)
        {
            return;
        }

        // Press events go to a MapWindowClientMarkerManager on the container if one exists;
        // otherwise they are dropped.
        var manager = _window.MapContainer.GetComponent<MapWindowClientMarkerManager>();
        if (manager != null)
        {
            manager.OnPointerDown(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_window != null)
        {
            _window.MapContainer.OnDrag(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_window != null)
        {
            _window.MapContainer.OnBeginDrag(eventData);
        }
    }
}
