using UnityEngine;

/// <summary>
/// Colour alpha and hex text.
/// </summary>
public static class ColorExtensions
{
	public static Color WithAlpha(this Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	/// <summary>
	/// "#RRGGBBAA", as rich-text colour tags take it.
	/// </summary>
	public static string ToHexString(this Color color)
	{
		return ((Color32)color).ToHexString();
	}

	public static string ToHexString(this Color32 color)
	{
		return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.r, color.g, color.b, color.a);
	}

	/// <summary>
	/// "RRGGBB" without '#' or alpha, as typed into a hex field.
	/// </summary>
	public static string GetHexCode(this Color color)
	{
		Color32 c = color;
		return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
	}
}
