/*
 * Shows one map marker for a MapMarkerData, on either the map window or the compass. SetData
 * stores the data and window and pushes label, colour and scale through Unity events; the
 * Invalidate methods re-read the data, and SlowUpdate re-runs position and scale and rewrites the
 * remaining-time text. Scroll and drag over a marker are handed to the map container so they still
 * act on the map. Disabling the marker clears its data, so later data-reading updates skip it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[SDKScript, HurtDBPublish]
public class MapComponentMarker : SlowUpdater, IMapMarkerScalable, IScrollHandler, IPointerDownHandler, IDragHandler, IBeginDragHandler
{
    public Vector3 WorldPosition { get; private set; }
    public MapMarkerData Data { get; private set; }
    [LocalizationKey]
    public string DefaultLabel;
    public Vector3Event Scale;
    public ColorEvent Color;
    public StringEvent TimeRemaining;
    public StringEvent Label;
    public bool ConstantSize = true;
    public float CompassScaleFactor = 0.5f;

    [NonSerialized]
    public RectTransform RectTransform;

    private float _expireTime;
    private float _maxDistance;
    private float _scaleMultiplier;
    private bool _compass;
    private CanvasGroup _canvasGroup;
    private MapWindow _window;

    public void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
        // Starts invisible; InvalidatePosition sets the alpha from the distance check.
        _canvasGroup.alpha = 0;
    }

    public void SetData(MapWindow window, MapMarkerData data, bool forCompass, float scaleMultiplier = 1)
    {
        Data = data;
        _window = window;
        _compass = forCompass;
        _scaleMultiplier = scaleMultiplier;
        _expireTime = data.ExpireTime;

        // An empty data label falls back to DefaultLabel before translation.
        Label.SafeInvoke(LocalizationUtilities.TryTranslation((!string.IsNullOrEmpty(data.Label)) ? data.Label : DefaultLabel));
        Color.SafeInvoke(data.Color);
        Scale.SafeInvoke(data.Scale);
        WorldPosition = data.Position;
        _maxDistance = data.MaxDistance;
        InvalidateAll();
    }

    public void InvalidatePosition()
    {
        if (Data == null)
        {
            Debug.LogWarning("Null data on position invalidate for marker");
            return;
        }

        WorldPosition = Data.Position;
        // For compass markers, CompassDisplay overwrites this placement every frame.
        transform.position = _window.MapContainer.WorldPosToViewportPos(Data.Position);
        transform.localRotation = _window.WorldToMapRot(Quaternion.Euler(Data.Rotation));
        var player = Singleton<GameManager>.Instance.FocusedPlayer;
        // With no focused player, the position becomes float.MinValue, which pushes the squared
        // distance far past any ordinary limit and hides the marker.
        var playerPos = player != null ? player.transform.position.xz() : new Vector2(float.MinValue, float.MinValue);

        // Distances are compared squared to avoid a square root: with MaxDistance 100, a marker
        // 150 units away (22500 > 10000) is hidden.
        var distance = (playerPos - WorldPosition.xz()).sqrMagnitude;

        _canvasGroup.alpha = distance > _maxDistance*_maxDistance ? 0 : 1;

        InvalidateScale();
    }

    public void InvalidateLabel()
    {
        if (Data == null)
        {
            Debug.LogWarning("Null data on label invalidate for marker");
            return;
        }

        Label.SafeInvoke(LocalizationUtilities.TryTranslation((!string.IsNullOrEmpty(Data.Label)) ? Data.Label : DefaultLabel));
    }

    public void InvalidateColor()
    {
        if (Data == null)
        {
            Debug.LogWarning("Null data on label invalidate for marker");
            return;
        }

        Color.SafeInvoke(Data.Color);
    }

    public void InvalidateScale()
    {
        if (_compass)
        {
            // Compass markers ignore map zoom: a factor of 0.5 with a multiplier of 2 gives scale
            // 1.
            RectTransform.localScale = Vector3.one*CompassScaleFactor*_scaleMultiplier;
        }
        else if (ConstantSize)
        {
            // Constant size cancels the container's zoom: at container scale 2 the marker gets
            // 0.5, so its on-screen size stays the same.
            var localScale = Vector3.one*(1/_window.MapContainer.RectTransform.localScale.x);
            transform.localScale = RectTransform.localScale = localScale;
        }
        else
        {
            RectTransform.localScale = Vector3.one*_scaleMultiplier;
        }
    }

    public void InvalidateAll()
    {
        InvalidatePosition();
        InvalidateLabel();
        InvalidateColor();
        InvalidateScale();
        InvalidateExpireTime();
    }

    private void InvalidateExpireTime()
    {
        if (Data == null)
        {
            Debug.LogWarning("Null data on label invalidate for marker");
            return;
        }

        _expireTime = Data.ExpireTime;
    }

    public override float SlowUpdate(float tickSizes)
    {
        // Without a time display or data there is nothing to update.
        if (TimeRemaining == null || Data == null)
        {
            return 0;
        }

        InvalidatePosition();
        InvalidateScale();
        // Expiry is measured against uLink's network server time.
        var currentTime = (float) uLink.NetworkTime.serverTime;

        // An expired marker shows no time rather than a negative count.
        if (_expireTime <= currentTime)
        {
            TimeRemaining.SafeInvoke(string.Empty);
        }
        else
        {
            // Rounding up shows 0.2 seconds left as 1s. Likewise 90000 s gives 1d:1h, 3725 s gives
            // 1h:2m, 125 s gives 2m:05s and 45 s gives 45s.
            var ts = new TimeSpan(0, 0, 0, Mathf.CeilToInt(_expireTime - currentTime));

            if (ts.Days > 0)
            {
                TimeRemaining.SafeInvoke(string.Format("{0}d:{1}h", ts.Days, ts.Hours));
            }
            else if (ts.Hours > 0)
            {
                TimeRemaining.SafeInvoke(string.Format("{0}h:{1}m", ts.Hours, ts.Minutes));
            }
            else if (ts.Minutes > 0)
            {
                TimeRemaining.SafeInvoke(string.Format("{0}m:{1}s", ts.Minutes, ts.Seconds.ToString("00")));
            }
            else
            {
                TimeRemaining.SafeInvoke(string.Format("{0}s", ts.Seconds));
            }
        }
        return 3;
    }

    public void OnDisable()
    {
        // Nulling Data makes the position, label, colour and expiry updates and SlowUpdate skip
        // this marker; a clear colour and zero scale hide it until SetData runs again.
        Data = null;
        Color.SafeInvoke(UnityEngine.Color.clear);
        Scale.SafeInvoke(Vector3.zero);
        TryUnRegister();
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
        // A press goes to the client marker manager on the map container, if there is one.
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
