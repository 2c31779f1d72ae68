using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The pannable, zoomable map container. Its RectTransform covers the whole level (the map
/// texture), so a world XZ position maps linearly onto its screen rect. Dragging pans, scrolling
/// zooms around the pointer within ZoomLimit (x = min, y = max), and SetTarget moves it to a
/// position and scale, instantly or smoothly.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DragRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IScrollHandler
{
	[HideInInspector]
	public RectTransform RectTransform;

	/// <summary>
	/// When set, the container is kept covering the screen (or centred on it when smaller).
	/// </summary>
	public bool ClampToScreen;

	public Vector2 ZoomLimit = new Vector2(0.5f, 4f);

	/// <summary>
	/// Relative scale change per unit of scroll.
	/// </summary>
	public float ZoomSpeed = 0.1f;

	/// <summary>
	/// How fast a non-instant SetTarget approaches its target (fraction per second, scaled).
	/// </summary>
	public float SmoothSpeed = 10f;

	private Vector2 _dragStartPointer;

	private Vector3 _dragStartPosition;

	private bool _hasTarget;

	private Vector3 _targetPosition;

	private float _targetScale = 1f;

	private void Awake()
	{
		if (RectTransform == null)
		{
			RectTransform = GetComponent<RectTransform>();
		}
	}

	private void Update()
	{
		if (!_hasTarget)
		{
			return;
		}
		float t = Mathf.Clamp01(SmoothSpeed * Time.deltaTime);
		RectTransform.position = Vector3.Lerp(RectTransform.position, _targetPosition, t);
		SetScale(Mathf.Lerp(RectTransform.localScale.x, _targetScale, t));
		if ((RectTransform.position - _targetPosition).sqrMagnitude < 0.01f && Mathf.Abs(RectTransform.localScale.x - _targetScale) < 0.0001f)
		{
			RectTransform.position = _targetPosition;
			SetScale(_targetScale);
			_hasTarget = false;
		}
		VerifyPosition();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_hasTarget = false;
		_dragStartPointer = eventData.position;
		_dragStartPosition = RectTransform.position;
	}

	public void OnDrag(PointerEventData eventData)
	{
		_hasTarget = false;
		Vector2 moved = eventData.position - _dragStartPointer;
		RectTransform.position = _dragStartPosition + new Vector3(moved.x, moved.y, 0f);
		VerifyPosition();
	}

	/// <summary>
	/// Zooms around the pointer: the map point under the cursor stays under it.
	/// </summary>
	public void OnScroll(PointerEventData eventData)
	{
		_hasTarget = false;
		float oldScale = RectTransform.localScale.x;
		float newScale = Mathf.Clamp(oldScale * (1f + eventData.scrollDelta.y * ZoomSpeed), ZoomLimit.x, ZoomLimit.y);
		if (oldScale <= 0f || Mathf.Approximately(newScale, oldScale))
		{
			return;
		}
		Vector3 pointer = new Vector3(eventData.position.x, eventData.position.y, RectTransform.position.z);
		RectTransform.position = pointer + (RectTransform.position - pointer) * (newScale / oldScale);
		SetScale(newScale);
		VerifyPosition();
	}

	public void SetScale(float scale)
	{
		RectTransform.localScale = new Vector3(scale, scale, 1f);
	}

	/// <summary>
	/// Moves the container (placed by the given pivot) to position at the given scale; instant
	/// applies it now, otherwise Update eases towards it.
	/// </summary>
	public void SetTarget(Vector3 position, Vector2 pivot, float scale, bool instant)
	{
		RectTransform.pivot = pivot;
		_targetPosition = new Vector3(position.x, position.y, RectTransform.position.z);
		_targetScale = scale;
		if (instant)
		{
			_hasTarget = false;
			RectTransform.position = _targetPosition;
			SetScale(scale);
			VerifyPosition();
		}
		else
		{
			_hasTarget = true;
		}
	}

	public void SetTarget(Vector2 position, Vector2 pivot, float scale, bool instant)
	{
		SetTarget(new Vector3(position.x, position.y, 0f), pivot, scale, instant);
	}

	/// <summary>
	/// With ClampToScreen, pushes the container back so it covers the screen on each axis where it
	/// is larger than the screen, and centres it on an axis where it is smaller.
	/// </summary>
	public void VerifyPosition()
	{
		if (!ClampToScreen)
		{
			return;
		}
		Rect rect = RectTransform.GetWorldRect();
		Vector3 offset = Vector3.zero;
		offset.x = ClampAxis(rect.xMin, rect.xMax, 0f, Screen.width);
		offset.y = ClampAxis(rect.yMin, rect.yMax, 0f, Screen.height);
		RectTransform.position += offset;
	}

	private static float ClampAxis(float min, float max, float screenMin, float screenMax)
	{
		if (max - min <= screenMax - screenMin)
		{
			return (screenMin + screenMax) * 0.5f - (min + max) * 0.5f;
		}
		if (min > screenMin)
		{
			return screenMin - min;
		}
		if (max < screenMax)
		{
			return screenMax - max;
		}
		return 0f;
	}

	/// <summary>
	/// Screen position on the map of a world position (XZ across the level bounds).
	/// </summary>
	public Vector3 WorldPosToViewportPos(Vector3 worldPos)
	{
		Vector2 fraction = WorldToFraction(worldPos);
		Rect rect = RectTransform.GetWorldRect();
		return new Vector3(rect.xMin + fraction.x * rect.width, rect.yMin + fraction.y * rect.height, RectTransform.position.z);
	}

	/// <summary>
	/// World position (y = 0) under a screen position on the map.
	/// </summary>
	public Vector3 ScreenPosToWorldPos(Vector2 screenPos)
	{
		Rect rect = RectTransform.GetWorldRect();
		Bounds bounds = GetLevelBounds();
		float fx = rect.width > 0f ? (screenPos.x - rect.xMin) / rect.width : 0f;
		float fy = rect.height > 0f ? (screenPos.y - rect.yMin) / rect.height : 0f;
		return new Vector3(bounds.min.x + fx * bounds.size.x, 0f, bounds.min.z + fy * bounds.size.z);
	}

	private static Vector2 WorldToFraction(Vector3 worldPos)
	{
		Bounds bounds = GetLevelBounds();
		float fx = bounds.size.x > 0f ? (worldPos.x - bounds.min.x) / bounds.size.x : 0f;
		float fy = bounds.size.z > 0f ? (worldPos.z - bounds.min.z) / bounds.size.z : 0f;
		return new Vector2(fx, fy);
	}

	private static Bounds GetLevelBounds()
	{
		var root = LevelSingleton<LevelRootRegister>.LevelInstance;
		if (root == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		return new Bounds(root.CenterOfMap, root.Size);
	}
}
