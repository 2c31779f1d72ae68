/*
 * Lets the user resize a chat panel by dragging a handle up or down. Drags move the handle's own
 * anchored y, and each frame Update copies that y into TargetTransform's height. Hovering fades
 * the handle's CanvasGroup to full opacity, and leaving fades it back to half.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChatDragger : HurtMonoBehavior, IDragHandler, IBeginDragHandler, IPointerEnterHandler, IPointerExitHandler
{
	public RectTransform TargetTransform;

	public float AlphaFadeSpeed = 2f;

	private RectTransform _rectTransform;

	private CanvasGroup _canvasGroup;

	private float _targetAlpha = 0.5f;

	private float _lastDragPos;

	private void Awake()
	{
		_rectTransform = GetComponent<RectTransform>();
		_canvasGroup = GetComponent<CanvasGroup>();
	}

	private void Update()
	{
		float handleY = _rectTransform.anchoredPosition.y;
		Vector2 sizeDelta = TargetTransform.sizeDelta;
		// The panel height follows the handle's y. The 1-unit tolerance skips rewriting sizeDelta
		// when the two differ by less than one unit.
		if (Mathf.Abs(sizeDelta.y - handleY) > 1f)
		{
			TargetTransform.sizeDelta = new Vector2(sizeDelta.x, handleY);
		}
		if (Mathf.Abs(_canvasGroup.alpha - _targetAlpha) > 0.01f)
		{
			// Alpha moves by at most AlphaFadeSpeed per second. At the default of 2, going from
			// 0.5 to 1 takes 0.25 seconds.
			_canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, _targetAlpha, AlphaFadeSpeed * Time.deltaTime);
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_lastDragPos = eventData.position.y;
	}

	public void OnDrag(PointerEventData eventData)
	{
		// The delta is taken from the previous drag event, so the handle moves with the pointer
		// instead of jumping to it.
		float dragDelta = eventData.position.y - _lastDragPos;
		_lastDragPos = eventData.position.y;
		_rectTransform.anchoredPosition = new Vector2(_rectTransform.anchoredPosition.x, _rectTransform.anchoredPosition.y + dragDelta);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		_targetAlpha = 1f;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_targetAlpha = 0.5f;
	}
}
