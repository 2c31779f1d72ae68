/*
 * Swaps the Image sprite between OnSprite and OffSprite to follow the Toggle, and shows
 * HoverSprite while the pointer is over it. The value-change listener is added once in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[SDKScript(Full=true)]
public class ToggleSpriteTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Toggle _toggle;
    private Image _image;

    public Sprite OnSprite;
    public Sprite OffSprite;

    public Sprite HoverSprite;

    private void Awake()
    {
        _toggle = GetComponent<Toggle>();

        _toggle.onValueChanged.AddListener(OnValueChange);

        _image = GetComponent<Image>();
    }

    #region Monobehaviour

    /// <summary>
    /// Resyncs the sprite to the toggle state, for example to clear a hover sprite left from before
    /// the object was disabled.
    /// </summary>
    public void OnEnable()
    {
        _image.sprite = _toggle.isOn ? OnSprite : OffSprite;
    }
    #endregion

    #region Toggle
    /// <summary>
    /// A value change while hovered replaces HoverSprite with the state sprite.
    /// </summary>
    void OnValueChange(bool val)
    {
        _image.sprite = val ? OnSprite : OffSprite;
    }
    #endregion

    #region EventSystem

    public void OnPointerEnter(PointerEventData eventData)
    {
        _image.sprite = HoverSprite;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _image.sprite = _toggle.isOn ? OnSprite : OffSprite;
    }

    #endregion

}
