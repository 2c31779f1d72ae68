/*
 * Runs the map UI as a corner minimap that can expand into a large view; the Map input toggles
 * between them. Expanding closes HUD panels and disables the world camera. Think runs every frame
 * to refresh the texture, background colour, zoom limits and viewport layout, and keeps the
 * minimap centred on the focused player. OnOpen sets the static NativeScale, in map pixels per
 * metre, which other map components read.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MapWindow:SimpleWindow<MapWindow> {
    public const float PixelsPerMeter = 1;

    public bool Expanded { get; private set; }
    public float CollapsedSize = 150;

    [Header("x(L) y(R) z(T) w(B)")]
    public Vector4 ExpandedMargin = new Vector4();

    public UnityEvent OnExpand;
    public UnityEvent OnCollapse;

    public RawImage MapImage;
    public RectTransform MapViewport;
    public DragRect MapContainer;
    public MapWindowComponentManager ComponentManager;

    public CompassDisplay Compass;

    public Text CloseCommandText;

    List<InputBinding> _bindings;
    PlayerHudManager _hudManager;

    bool _minimisedMinimap;

    public static float NativeScale { get; private set; }

    Image _backgroundImage;

    bool _locked = false;

    public override bool IsOpen {
        get { return true; }
    }

    void SetMinimap(bool isOn) {
        // The flag takes effect in Think, which sizes the collapsed viewport to zero while it is
        // set.
        _minimisedMinimap = isOn;
        if (!Expanded) {
            Collapse();
        }
    }

    protected override void InitialiseInternal() {
        // The current server config is applied before subscribing, so the window starts open or
        // closed to match it.
        OnServerConfigInvalidated(Singleton<GameManager>.Instance.ServerConfig);

        _bindings = new List<InputBinding> {
            new InputBinding( "Map", Toggle, Rewired.InputActionEventType.ButtonJustReleased, Rewired.UpdateLoopType.Update )
        };
        _bindings.SetupBindings();

        _hudManager = GameManagerUtilities.PlayerComponent<PlayerHudManager>();

        RectTransform.anchorMin = Vector2.zero;
        RectTransform.anchorMax = Vector2.one;
        RectTransform.sizeDelta = Vector2.zero;
        RectTransform.anchoredPosition = Vector2.zero;

        _backgroundImage = MapViewport.GetComponent<Image>();
        Singleton<OptionsManager>.Instance.OnLanguageChanged += OnLanguageChanged;
        Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
        Singleton<GameManager>.Instance.OnServerConfigInvalidated += OnServerConfigInvalidated;
        Collapse();
    }

    void OnServerConfigInvalidated(ServerConfig config) {
        if (!config.MapEnabled && gameObject.activeSelf) {
            Close();
        } else if (config.MapEnabled && !gameObject.activeSelf) {
            Open();
        }
    }

    void OnLanguageChanged(string lang) {
        var translation = LocalizationUtilities.TryTranslation("UI/Map/Close Command");
        var keyMap = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("Map");
        CloseCommandText.text = translation.SafeFormat(keyMap);
    }

    void OnOptionsInvalidated(OptionsConfiguration config) {
        SetMinimap(config.HideMinimap);
    }

    void Toggle(Rewired.InputActionEventData obj) {
        // Expanding is also refused while a keyboard input has focus, so typing the key in a text
        // field does not open the map.
        if (Singleton<UIFocusManager>.Instance.InputLocked || _locked) { return;}

        if (Expanded) {
            Collapse();
        } else if(!Singleton<UIFocusManager>.Instance.KeyboardFocusedInput) {
            Expand();
        }
    }

    public override bool HasFocus() {
        return Expanded;
    }

    public void Expand() {
        if (Expanded) { return; }

        if (!_hudManager) {
            _hudManager = GameManagerUtilities.PlayerComponent<PlayerHudManager>();
        }
        if (_hudManager != null) {
            _hudManager.CloseAll(true);
        }

        MapViewport.anchorMin = Vector2.zero;
        MapViewport.anchorMax = Vector2.one;
        // Margins (10, 20, 30, 40) give sizeDelta (30, 70) and anchoredPosition (20, 30).
        MapViewport.sizeDelta = new Vector2(ExpandedMargin.x + ExpandedMargin.y, ExpandedMargin.z + ExpandedMargin.w);
        MapViewport.anchoredPosition = new Vector2(ExpandedMargin.y, ExpandedMargin.z);


        // The language argument is unused, so null simply refreshes the close hint with the
        // current key mapping.
        OnLanguageChanged(null);
        
        Expanded = true;
        MapContainer.ClampToScreen = Expanded;

        ScrollToPlayer(true);

        Singleton<WorldCamera>.Instance.Camera.enabled = false;
        MapContainer.VerifyPosition();
        OnExpand.SafeInvoke();
    }

    public void Collapse() {

        if (!Expanded) {
            return;
        }

        Expanded = false;
        MapContainer.ClampToScreen = Expanded;
        ScrollToPlayer(true);

        Singleton<WorldCamera>.Instance.Camera.enabled = true;
        OnCollapse.SafeInvoke();
    }

    public override void Think() {
        MapContainer.ZoomLimit.y = Mathf.Max(MapContainer.ZoomLimit.x, NativeScale);
        MapContainer.ClampToScreen = Expanded;

        MapContainer.enabled = true;
        MapImage.texture = Singleton<MapManagerClient>.Instance.MapTexture;
        _backgroundImage.color = Singleton<MapManagerClient>.Instance.MapBackgroundColor.WithAlpha(1f);
        if (MapImage.texture) {
            // A 2048-pixel-high texture on a 1080-pixel screen allows zoom up to about 1.9 when
            // that exceeds both the lower limit and NativeScale.
            MapContainer.ZoomLimit = new Vector2(MapContainer.ZoomLimit.x, Mathf.Max(MapContainer.ZoomLimit.x, NativeScale, (float)MapImage.texture.height / (float)Screen.height));
        } else {
            MapContainer.ZoomLimit = Vector2.one;
        }

        if (!Expanded) {
            // Collapsed, the viewport is anchored to the parent's top-right corner.
            MapViewport.anchorMin = Vector2.one;
            MapViewport.anchorMax = Vector2.one;
            var size = _minimisedMinimap ? 0 : CollapsedSize;
            MapViewport.sizeDelta = new Vector2(size,size);
            MapViewport.anchoredPosition = Vector2.zero;

            Compass.gameObject.SetActive(true);
            MapContainer.SetScale(NativeScale);

            if (Singleton<GameManager>.Instance.FocusedPlayer != null) {
                ScrollToPlayer(true);
            }
        } else {

            MapViewport.anchorMin = Vector2.zero;
            MapViewport.anchorMax = Vector2.one;
            MapViewport.sizeDelta = new Vector2(ExpandedMargin.x + ExpandedMargin.y, ExpandedMargin.z + ExpandedMargin.w);
            MapViewport.anchoredPosition = new Vector2(ExpandedMargin.y, ExpandedMargin.z);
           

            // In the large view, releasing Space scrolls smoothly rather than instantly to the
            // player.
            if (Singleton<GameManager>.Instance.FocusedPlayer != null && Input.GetKeyUp(KeyCode.Space)) {
                ScrollToPlayer(false);
            }
        }
    }


    public void ScrollToPosition(Vector3 worldPos, bool instant = false) {
        var playerMapPos = worldPos.xz();
        var root = LevelSingleton<LevelRootRegister>.LevelInstance;
        Bounds mapBounds = new Bounds(root.CenterOfMap, root.Size);

        // Converts world x and z into fractions of the level bounds. In a 1000 m level centred on
        // the origin, x = 250 gives (250 + 500) / 1000 = 0.75.
        playerMapPos = new Vector2((playerMapPos.x - mapBounds.min.x) / mapBounds.size.x,(playerMapPos.y - mapBounds.min.z) / mapBounds.size.z);
        // centre the position in the viewport (pivot 0.5 0.5)
        var parentRect = MapViewport.GetWorldRect();
        var rect = MapContainer.RectTransform.GetWorldRect();
        // A fraction of 0.5 targets the viewport centre, and 0.75 targets a quarter of the
        // container width to the left of it.
        var targetPos = parentRect.center + new Vector2((1f-playerMapPos.x) * rect.width - rect.width/2,(1f-playerMapPos.y) * rect.height- rect.height/2);
        MapContainer.SetTarget(targetPos,new Vector2(0.5f,0.5f), NativeScale, instant);
    }
    protected override void OnOpen() {
        
        var tex = Singleton<MapManagerClient>.Instance.MapTexture;
        // Without a map texture, the window closes itself immediately.
        if (!tex) { 
            Close();
            return;
        }
        
        MapImage.texture = tex;
        MapImage.SetNativeSize();

        var root = LevelSingleton<LevelRootRegister>.LevelInstance;
        // A 2048-pixel texture over a 1024 m level gives a NativeScale of 2.
        NativeScale = tex.width / root.Size.x * PixelsPerMeter;
    }

    protected override void OnClose() {
        FPSInputController.DisableHotbarScroll = false;
    }

    /// <summary>
    /// Only yaw is kept, with its sign flipped about the screen z axis, so a turn that is clockwise
    /// seen from above stays clockwise on the map. A 90° heading gives -90° about z.
    /// </summary>
    public Quaternion WorldToMapRot(Quaternion rotation) {
        var ang = rotation.eulerAngles.y;
        return Quaternion.Euler(new Vector3(0,0,-ang));
    }

    public void ScrollToPlayer(bool instant) {
        if (!Singleton<GameManager>.Instance.FocusedPlayer) { return; }
        ScrollToPosition(Singleton<GameManager>.Instance.FocusedPlayer.transform.position, instant);
        
    }

    public void OnDestroy() {
        _bindings.TeardownBindings();
        // Each unsubscribe is guarded so that managers which no longer exist are not touched.
        if (Singleton<OptionsManager>.HasInstance()) {
            Singleton<OptionsManager>.Instance.OnLanguageChanged -= OnLanguageChanged;
            Singleton<OptionsManager>.Instance.OnInvalidated.RemoveListener(OnOptionsInvalidated);
        }
        if (Singleton<GameManager>.HasInstance()) {
            Singleton<GameManager>.Instance.OnServerConfigInvalidated -= OnServerConfigInvalidated;
        }
    }

    public void SetLocked(bool locked) {
        Compass.gameObject.SetActive(locked);
        CloseCommandText.gameObject.SetActive(locked);
        _locked = locked;
    }
}
