/*
 * A screen-space marker that tracks a world position. Each frame it moves an internal position
 * toward the target at 3000 units per second and projects it with the main camera. It clamps the
 * result to the screen inset by Margin, and whenever it clamps it shows Pointer rotated toward the
 * off-screen side. After Awake it starts inactive; SetEnabled turns it on and off.
 */
using UnityEngine;

public class ConstructionVisibilityIndicator : Singleton<ConstructionVisibilityIndicator>
{
    public float Margin = 32;

    public RectTransform Pointer;
    private Camera _mainCamera;

    private RectTransform _rectTransform;
    private Vector3 _actualPosition;
    private Vector3 _targetPosition;
    private Vector3 _pointer;

    public override void Awake()
    {
        base.Awake();
        // Caches the main camera once; a camera change later is not picked up.
        _mainCamera = Camera.main;
        _rectTransform = GetComponent<RectTransform>();
        gameObject.SetActive(false);
    }

    public void Update()
    {
        // Eases toward the target instead of jumping.
        _actualPosition = Vector3.MoveTowards(_actualPosition, _targetPosition, Time.deltaTime * 3000);
        var screenPoint = _mainCamera.WorldToScreenPoint(_actualPosition);

        screenPoint = new Vector3(screenPoint.x, screenPoint.y, Mathf.Clamp(screenPoint.z, -10, 10));
        var width = Screen.width;
        var height = Screen.height;
        if (screenPoint.x < Margin)
        {
            // E.g. a projected x of -50 with Margin 32 is pinned to 32 and marks the left edge
            // with -1.
            _pointer.x = -1;
            screenPoint.x = Margin;
        }
        else if (screenPoint.x > width - Margin)
        {
            _pointer.x = 1;
            screenPoint.x = width - Margin;
        }
        else
            _pointer.x = 0;

        if (screenPoint.y < Margin)
        {
            _pointer.y = -1;
            screenPoint.y = Margin;
        }
        else if (screenPoint.y > height - Margin)
        {
            _pointer.y = 1;
            screenPoint.y = height - Margin;
        }
        else
            _pointer.y = 0;

        _rectTransform.position = screenPoint;

        // The pointer appears only when at least one axis was clamped.
        if (_pointer != Vector3.zero)
        {
            Pointer.gameObject.SetActive(true);

            // Aims Pointer's up axis along the clamp direction, so the corner case (1,1) points
            // diagonally up-right.
            Pointer.localRotation = Quaternion.LookRotation(Vector3.forward, _pointer);
        }
        else
        {
            Pointer.gameObject.SetActive(false);
        }

        // Draws a small red cube at the tracked world position for debugging.
        DebugHelper.DrawCube(_actualPosition, Vector3.one * .125f, Quaternion.identity, Color.red, 0);
    }

    public void SetTarget(Vector3 target)
    {
        _targetPosition = target;
    }

    public void SetEnabled(bool isEnabled)
    {
        gameObject.SetActive(isEnabled);
    }
}
