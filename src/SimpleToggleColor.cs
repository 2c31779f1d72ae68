/*
 * Eases the Image color each frame toward HoverColor while the pointer is over it, and otherwise
 * toward OnColor or OffColor to match the Toggle. The blend uses TransitionSpeed times deltaTime
 * as the lerp factor, so the color approaches its target gradually.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleToggleColor : HurtMonoBehavior, IPointerEnterHandler, IPointerExitHandler
{
    private Toggle _toggle;
    private Image _image;

    public float TransitionSpeed = 1.0f;
    public Color OnColor;
    public Color HoverColor;
    public Color OffColor;

    bool _isHover;

    private void Start()
    {
        _toggle = GetComponent<Toggle>();
        _image = GetComponent<Image>();
    }

    private void Update()
    {
        if (_isHover)
        {
            _image.color = Color.Lerp(_image.color, HoverColor, TransitionSpeed*Time.deltaTime);
        }
        else
        {
            _image.color = Color.Lerp(_image.color, _toggle.isOn ? OnColor : OffColor, TransitionSpeed*Time.deltaTime);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isHover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isHover = false;
    }

    /// <summary>
    /// Clears hover so the element does not stay in hover color after it is re-enabled.
    /// </summary>
    void OnDisable()
    {
        _isHover = false;
    }
}
