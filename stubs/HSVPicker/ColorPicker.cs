// Stand-in for the HSV colour picker (judah4 HSV-Color-Picker-Unity) ColorPicker component and HexColorField helper:
// the picker keeps its colour and raises onValueChanged when it changes; hex parsing is real. The events
// (ColorChangedEvent, HSVChangedEvent) live in src/ColorPicker.cs.
using System.Globalization;
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
	private Color _color = Color.red;

	public ColorChangedEvent onValueChanged = new ColorChangedEvent();

	public Color CurrentColor
	{
		get { return _color; }
		set
		{
			if (_color == value)
			{
				return;
			}
			_color = value;
			onValueChanged.Invoke(_color);
		}
	}
}

public class HexColorField : MonoBehaviour
{
	// Accepts RGB, RGBA, RRGGBB or RRGGBBAA with an optional leading '#'.
	public static bool HexToColor(string hex, out Color32 color)
	{
		color = new Color32(0, 0, 0, 255);
		if (string.IsNullOrEmpty(hex))
		{
			return false;
		}
		string h = hex.StartsWith("#") ? hex.Substring(1) : hex;
		if (h.Length == 3 || h.Length == 4)
		{
			var expanded = new System.Text.StringBuilder();
			foreach (char c in h) expanded.Append(c).Append(c);
			h = expanded.ToString();
		}
		if (h.Length != 6 && h.Length != 8)
		{
			return false;
		}
		uint value;
		if (!uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return false;
		}
		if (h.Length == 6)
		{
			value = (value << 8) | 0xFF;
		}
		color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
		return true;
	}
}
