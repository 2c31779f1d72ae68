/*
 * A color swatch whose border switches to SelectedColor when selected and back to its starting
 * color when not; SetColor fills the swatch and shades the backdrop by transparency.
 */
using UnityEngine;
using UnityEngine.UI;

[SDKScriptAttribute]
public class ColorButtonBordered : MonoBehaviour
{
	public RawImage TranparentBackground;

	public Image Border;

	public Image Color;

	public UnityEngine.Color SelectedColor;

	private UnityEngine.Color _defaultColor;

	private void Start()
	{
		_defaultColor = Border.color;
		// Keeps the starting border color, with alpha forced to 1.
		_defaultColor = _defaultColor.WithAlpha(1f);
		Border.color = _defaultColor;
	}

	public void SetSelected(bool selected = true)
	{
		Border.color = ((!selected) ? _defaultColor : SelectedColor);
	}

	public void SetColor(UnityEngine.Color color)
	{
		// The backdrop brightness follows transparency: alpha 1 gives black, and alpha 0.25 gives
		// 0.75 grey.
		float transparency = 1f - color.a;
		TranparentBackground.color = new UnityEngine.Color(transparency, transparency, transparency);
		Color.color = color;
	}
}
