/*
 * Draws a screen-space marker for a world position. SetData stores the position and fills in the
 * icon, progress wipe and territory label. Update then moves the marker each frame to the camera's
 * projection of that position, shows the rounded distance and sets the fade. Init runs from Awake
 * and again from SetData, so SetData still has the camera and components if it is called before
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeaconMarker : HurtMonoBehavior
{
    public Image ProgressWipe;
    public Image Sprite;
    public Text DistanceText;
    public Text TerritoryName;
    protected Vector3 CurrentPosition;

    private Camera _mainCamera;
    private RectTransform _rectTransform;
    private CanvasGroup _canvasGroup;
    private bool _isInit;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        // _isInit makes the lookups run once, whichever of Awake and SetData calls first.
        if (_isInit)
        {
            return;
        }

        _isInit = true;
        _mainCamera = Camera.main;
        _rectTransform = GetComponent<RectTransform>();
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    public void SetData(Vector3 position, string territoryName, float markerPercentage, string iconName)
    {
        Init();

        CurrentPosition = position;

        if (string.IsNullOrEmpty(iconName))
        {
            Sprite.sprite = null;
            Sprite.gameObject.SetActive(false);
        }
        else
        {
            Sprite.sprite = SpriteResourceLoader.GetSprite(iconName, false);
            Sprite.gameObject.SetActive(true);
        }

        // A zero or negative percentage hides the wipe rather than showing an empty fill.
        if (markerPercentage <= 0)
        {
            ProgressWipe.gameObject.SetActive(false);
        }
        else
        {
            ProgressWipe.gameObject.SetActive(true);
            ProgressWipe.fillAmount = markerPercentage;
        }

        TerritoryName.text = territoryName;
    }

    protected virtual void Update()
    {
        var distance = Mathf.Round(Vector3.Distance(_mainCamera.transform.position, CurrentPosition));

        // t grows with distance up to 20 m, so nearby beacons are faint: 10 m gives 0.5, and 20 m
        // or more gives 1.
        var t = Mathf.Clamp(distance, 0, 20) / 20f;

        DistanceText.text = string.Format("{0}m", distance);
        var v = _mainCamera.WorldToScreenPoint(CurrentPosition);
        // Depth is clamped to ±10 but keeps its sign, and a depth below -1 means the point is
        // behind the camera, which forces the alpha to 0.
        v = new Vector3(v.x, v.y, Mathf.Clamp(v.z, -10, 10));
        _rectTransform.position = v;
        _canvasGroup.alpha = (v.z < -1 ? 0 : 1) * t;
    }
}
