/*
 * Restyles every Text under this object while the pointer is over it. Awake caches the Texts once,
 * Awake and OnEnable apply the exit style and color, and the two pointer handlers switch the style
 * and RGB between the hover and exit settings.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// BoldHover will make text bold and a specified color when hover state is active.
/// </summary>
[SDKScript]
public class BoldHover : HurtMonoBehavior, IPointerEnterHandler, IPointerExitHandler
{
	private Text[] _texts;

	public FontStyle OnHoverStyle;
	public Color OnHoverColor;

	public FontStyle OnExitStyle;
	public Color OnExitColor;

	private void Awake()
	{
		_texts = GetComponentsInChildren<Text>();

		for (int i = 0; i < _texts.Length; i++)
		{
			var t = _texts[i];
			t.color = OnExitColor;
			t.fontStyle = OnExitStyle;
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
		for (int i = 0; i < _texts.Length; i++)
		{
			_texts[i].fontStyle = OnHoverStyle;
			// Only RGB comes from OnHoverColor, and each Text keeps its current alpha, so a fade
			// set elsewhere still holds during hover.
			_texts[i].color = new Color(OnHoverColor.r, OnHoverColor.g, OnHoverColor.b, _texts[i].color.a);
		}
	}

	public void OnPointerExit(PointerEventData data)
	{
		for (int i = 0; i < _texts.Length; i++)
		{
			_texts[i].fontStyle = OnExitStyle;
			_texts[i].color = new Color(OnExitColor.r, OnExitColor.g, OnExitColor.b, _texts[i].color.a);
		}
	}

	private void OnEnable()
	{
		for (int i = 0; i < _texts.Length; i++)
		{
			var t = _texts[i];
			t.color = OnExitColor;
			t.fontStyle = OnExitStyle;
		}
	}
}
