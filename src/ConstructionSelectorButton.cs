/*
 * A clickable option in a sort row. It carries an arbitrary Value, passes it to OnPressAction on
 * click and asks its parent row to move the highlight cursor onto itself. Hovering raises the
 * background alpha target to 1. Leaving sets the target to 1 when the option is selected and to
 * 0.5 otherwise, and Update fades toward it by a fixed step each frame. SetParentSortRow must be
 * called before a click.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A concrete, non-generic subclass, so the event can be declared as a field type for an object
/// payload.
/// </summary>
public class ConstructionSelectorAction : UnityEvent<object>
{
}

public class ConstructionSelectorButton : HurtMonoBehavior, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    private RectTransform _rectTransform;
    public Image Sprite;
    public Image BackgroundImage;

    public object Value;
    public ConstructionSelectorAction OnPressAction;

    private const float FadeSpeed = 0.05f;

    private float _targetAlpha;

    private bool _isSelected;
    private IConstructionSortRow _sortRow;
    private bool _isOver;

    public void Awake()
    {
        _targetAlpha = 0.5f;
        _rectTransform = GetComponent<RectTransform>();
        // Created fresh in Awake, so listeners are added by the owning row after the button is
        // instantiated.
        OnPressAction = new ConstructionSelectorAction();
    }

    public void SetParentSortRow(IConstructionSortRow parent)
    {
        _sortRow = parent;
    }

    public void SetSprite(Sprite sprite)
    {
        Sprite.sprite = sprite;
    }

    public void SetSelected(bool selected)
    {
        _isSelected = selected;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnPressAction.Invoke(Value);
        // The parent row must be set beforehand, or the click fails after the action has already
        // been invoked.
        _sortRow.SetHighlightPosition(_rectTransform);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _targetAlpha = 1;
        if (!_isOver)
        {
            _isOver = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isOver = false;
        _targetAlpha = _isSelected ? 1 : .5f;
    }

    public void Update()
    {
        // Reparenting under the grid can leave a non-unit local scale; this resets it every frame.
        if (_rectTransform.localScale != Vector3.one)
        {
            _rectTransform.localScale = Vector3.one;
        }

        // The step is per frame rather than per second, so going from 0.5 to 1 always takes 10
        // frames.
        BackgroundImage.color = BackgroundImage.color.WithAlpha(Mathf.MoveTowards(BackgroundImage.color.a, _targetAlpha, FadeSpeed));
    }
}
