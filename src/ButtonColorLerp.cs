/*
 * Sets the attached Image color from two pointer flags, hover and pressed, which the four pointer
 * handlers update before they call Invalidate to work out the color. When a sibling Button is
 * disabled, the handlers reset the color to DefaultColor and leave the flags unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// ButtonColorLerp will switch the color of the attached Image component between its default, hover and click colors.
/// </summary>
[SDKScript]
public class ButtonColorLerp : HurtMonoBehavior, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
	[FormerlySerializedAs("OnExitColor")]
	public Color DefaultColor;
	public Color OnHoverColor;
	public Color OnClickColor;

	private Image _image;
	private bool _isOver;
	private bool _isMouseDown;
	private Button _button;
    private bool _enabled = true;

	private void Awake()
	{
		_image = GetComponent<Image>();
		_button = GetComponent<Button>();
		_image.color = DefaultColor;
	}

	private void OnEnable()
	{
		_image.color = DefaultColor;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!DoButtonCheck()) return;
		_isOver = true;
		Invalidate();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (!DoButtonCheck()) return;
		_isOver = false;
		Invalidate();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!DoButtonCheck()) return;
		_isMouseDown = true;
		Invalidate();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!DoButtonCheck()) return;
		_isMouseDown = false;
		Invalidate();
	}

	/// <summary>
	/// Colors are chosen in this order: disabled through SetEnabled gives DefaultColor, over and
	/// pressed gives OnClickColor, over alone gives OnHoverColor, and anything else gives
	/// DefaultColor. Pressing and then dragging off shows DefaultColor, and dragging back while
	/// still held shows OnClickColor again.
	/// </summary>
	public void Invalidate()
	{
        if (!_enabled)
        {
            _image.color = DefaultColor;
            return;
        }

		if (_isOver)
		{
			if (_isMouseDown)
			{
				_image.color = OnClickColor;
			}
			else
			{
				_image.color = OnHoverColor;
			}
		}
		else
		{
			_image.color = DefaultColor;
		}
	}

	private bool DoButtonCheck()
	{
		if (!_button) return true;
		if (!_button.enabled)
		{
			_image.color = DefaultColor;
			return false;
		}
		return true;
	}

    /// <summary>
    /// This does not call Invalidate, so the new state shows only at the next pointer event.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }
}
