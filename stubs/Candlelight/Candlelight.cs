// Stand-in for Candlelight (HyperText UI library and its core helpers): the HyperText component keeps its text;
// ColorHSV converts colours for real.
using System;
using UnityEngine;

namespace Candlelight
{
	public struct ColorHSV
	{
		// All components in 0..1.
		public float Hue;
		public float Saturation;
		public float Value;
		public float Alpha;

		public ColorHSV(float hue, float saturation, float value, float alpha)
		{
			Hue = hue;
			Saturation = saturation;
			Value = value;
			Alpha = alpha;
		}

		public ColorHSV(Color color)
		{
			float max = Math.Max(color.r, Math.Max(color.g, color.b));
			float min = Math.Min(color.r, Math.Min(color.g, color.b));
			float delta = max - min;
			float h = 0f;
			if (delta > 0f)
			{
				if (max == color.r) h = (color.g - color.b) / delta;
				else if (max == color.g) h = 2f + (color.b - color.r) / delta;
				else h = 4f + (color.r - color.g) / delta;
				h /= 6f;
				if (h < 0f) h += 1f;
			}
			Hue = h;
			Saturation = max > 0f ? delta / max : 0f;
			Value = max;
			Alpha = color.a;
		}

		public Color ToColor()
		{
			float h = (Hue - (float)Math.Floor(Hue)) * 6f;
			int sector = (int)h % 6;
			float f = h - (float)Math.Floor(h);
			float p = Value * (1f - Saturation);
			float q = Value * (1f - Saturation * f);
			float t = Value * (1f - Saturation * (1f - f));
			switch (sector)
			{
				case 0: return new Color(Value, t, p, Alpha);
				case 1: return new Color(q, Value, p, Alpha);
				case 2: return new Color(p, Value, t, Alpha);
				case 3: return new Color(p, q, Value, Alpha);
				case 4: return new Color(t, p, Value, Alpha);
				default: return new Color(Value, p, q, Alpha);
			}
		}
	}

}

namespace Candlelight.UI
{
	public class HyperText : MonoBehaviour
	{
		public class LinkInfo
		{
			public string Name;
		}

		public string text;
		public bool supportRichText;
	}
}
