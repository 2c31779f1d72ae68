using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI debug.
/// </summary>
public class UIDebug : Singleton<UIDebug>
{
	/// <summary>
	/// The enabled.
	/// </summary>
	public bool Enabled;

	/// <summary>
	/// The show raycast.
	/// </summary>
	public bool ShowRaycast;

	/// <summary>
	/// The show focused element.
	/// </summary>
	public bool ShowFocusedElement;


	private List<Image> _images = new List<Image>();
	private List<Text> _texts = new List<Text>();

	private struct DebugRectInfo
	{
		public DebugRectInfo(Rect rect, Color color, float duration)
		{
			// Expiry is an absolute Time.time. A duration of 0 expires at the moment it is
			// recorded.
			TimeExpired = Time.time + duration;
			Color = color;
			Rect = rect;
		}
		
		public float TimeExpired;
		public Color Color;
		public Rect Rect;
	}

	/// <summary>
	/// Static and keyed by string. Reusing a key replaces the earlier shape, so a call made every
	/// frame updates one entry instead of piling up.
	/// </summary>
	private static Dictionary<string, DebugRectInfo> _rects = new Dictionary<string, DebugRectInfo> ();

	private struct DebugTextInfo
	{
		public DebugTextInfo(Vector2 position, string text, Color color, float duration)
		{
			TimeExpired = Time.time + duration;
			Color = color;
			Text = text;
			Position = position;
		}
		
		public float TimeExpired;
		public Color Color;
		public string Text;
		public Vector2 Position;
	}

	private static Dictionary<string, DebugTextInfo> _textInfos = new Dictionary<string, DebugTextInfo> ();

	/// <summary>
	/// Rect the specified rect, color, duration and detailed.
	/// </summary>
	/// <param name="rect">Rect.</param>
	/// <param name="color">Color.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="detailed">if set to <c>true</c> detailed.</param>
	public static void Rect(string key, Rect rect, Color color, float duration = 0f, bool detailed = false)
	{
		_rects[key] = new DebugRectInfo(rect, color, duration);
		
		if (detailed)
		{
			// Corner markers use derived keys, so key "a" also writes "a_center", "a_topleft" and
			// so on. They are drawn fully opaque so they stay visible over a translucent rect.
			Point(key + "_center", rect.center, color.WithAlpha(1.0f), duration);
			// Corners are offset from the centre, with top meaning +y. Centre (50,50) with width
			// 20 and height 10 puts the top-right corner at (60,55).
			Point(key + "_topright", rect.center + new Vector2(rect.width / 2f, rect.height / 2f), color.WithAlpha(1.0f), duration);
			Point(key + "_topleft", rect.center + new Vector2(-rect.width / 2f, rect.height / 2f), color.WithAlpha(1.0f), duration);
			Point(key + "_bottomright", rect.center + new Vector2(rect.width / 2f, -rect.height / 2f), color.WithAlpha(1.0f), duration);
			Point(key + "_bottomleft", rect.center + new Vector2(-rect.width / 2f, -rect.height / 2f), color.WithAlpha(1.0f), duration);
		}
	}

	/// <summary>
	/// Point the specified point, color, duration and size.
	/// </summary>
	/// <param name="point">Point.</param>
	/// <param name="color">Color.</param>
	/// <param name="duration">Duration.</param>
	/// <param name="size">Size.</param>
	public static void Point(string key, Vector2 point, Color color, float duration = 0f, float size = 4)
	{
		// Draws a square of side size centred on the point. Size 4 at (10,10) covers (8,8) to
		// (12,12).
		_rects[key] = new DebugRectInfo(
			new Rect(point - (Vector2.one * size / 2f), Vector2.one * size), color, duration);
	}

	/// <summary>
	/// Label the specified text, point, color and duration.
	/// </summary>
	/// <param name="text">Text.</param>
	/// <param name="point">Point.</param>
	/// <param name="color">Color.</param>
	/// <param name="duration">Duration.</param>
	public static void Label(string key, string text, Vector2 point, Color color, float duration = 0f)
	{
		// Labels use their own map, so a label and a rect can share a key.
		_textInfos[key] = new DebugTextInfo(point, text, color, duration);
	}

}
