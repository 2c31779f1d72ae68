// Stand-in for UnityEngine.UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage, mesh effects, VertexHelper, UIVertex) and the canvas types: values kept, nothing drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	// Nothing raycasts the canvas here, so no filter is asked.
	public interface ICanvasRaycastFilter
	{
	}

	public sealed class CanvasRenderer : Component
	{
		private Color _color = Color.white;
		public void SetAlpha(float alpha) { _color.a = alpha; }
		public float GetAlpha() { return _color.a; }
		public void SetColor(Color color) { _color = color; }
		public Color GetColor() { return _color; }
	}

	public sealed class Canvas : Behaviour
	{
		public delegate void WillRenderCanvases();
		/// <summary>A static field-like event, so its backing field is the private static "willRenderCanvases" (read by reflection in src).</summary>
		public static event WillRenderCanvases willRenderCanvases;

		/// <summary>Runs the pending layout callbacks (the willRenderCanvases listeners).</summary>
		public static void ForceUpdateCanvases() { willRenderCanvases?.Invoke(); }

		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		public Camera worldCamera { get; set; }
		public bool pixelPerfect { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public static class RectTransformUtility
	{
		/// <summary>Screen-space overlay test: the rectangle's world corners are taken as screen positions (no camera projection).</summary>
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
		{
			var corners = new Vector3[4];
			rect.GetWorldCorners(corners);
			float minX = Mathf.Min(corners[0].x, corners[2].x), maxX = Mathf.Max(corners[0].x, corners[2].x);
			float minY = Mathf.Min(corners[0].y, corners[2].y), maxY = Mathf.Max(corners[0].y, corners[2].y);
			return screenPoint.x >= minX && screenPoint.x <= maxX && screenPoint.y >= minY && screenPoint.y <= maxY;
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		private Color _color = Color.white;
		private CanvasRenderer _canvasRenderer;

		public virtual Color color { get { return _color; } set { _color = value; SetVerticesDirty(); } }
		public virtual Material material { get; set; }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get
			{
				if (_canvasRenderer == null) _canvasRenderer = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
				return _canvasRenderer;
			}
		}

		public virtual void SetVerticesDirty() { }
		public virtual void SetNativeSize() { }

		/// <summary>No tweening here: the target alpha is applied at once.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
	}

	public abstract class MaskableGraphic : Graphic { }

	/// <summary>Size used for best fit; no text layout runs here, so it is the font size.</summary>
	public class TextGenerator
	{
		internal int _fontSize;
		public int fontSizeUsedForBestFit { get { return _fontSize; } }
	}

	public class Text : MaskableGraphic
	{
		private readonly TextGenerator _generator = new TextGenerator();
		private string _text = "";

		public virtual string text { get { return _text; } set { _text = value ?? ""; SetVerticesDirty(); } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMaxSize { get; set; } = 40;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public TextGenerator cachedTextGenerator { get { _generator._fontSize = resizeTextForBestFit ? resizeTextMaxSize : fontSize; return _generator; } }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		private float _fillAmount = 1f;
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}

	public class GraphicRaycaster : UIBehaviour { }

	/// <summary>A mesh being built for a graphic: vertices and triangles kept in lists.</summary>
	public class VertexHelper
	{
		private readonly List<UIVertex> _verts = new List<UIVertex>();
		private readonly List<int> _indices = new List<int>();

		public void Clear() { _verts.Clear(); _indices.Clear(); }

		/// <summary>One vertex per triangle corner (three per triangle).</summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in _indices) stream.Add(_verts[i]);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			int start = _verts.Count;
			_verts.AddRange(verts);
			for (int i = 0; i < verts.Count; i++) _indices.Add(start + i);
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		private Graphic _graphic;
		protected Graphic graphic { get { if (_graphic == null) _graphic = GetComponent<Graphic>(); return _graphic; } }
		public abstract void ModifyMesh(VertexHelper vh);
	}

	// Nothing builds a graphic's mesh here, so the effect only keeps its settings.
	public class Shadow : UIBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
	}
}
