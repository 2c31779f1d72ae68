// Stand-in for UnityEngine.UI layout components (LayoutElement, GridLayoutGroup, VerticalLayoutGroup): settings kept, no layout pass runs.
namespace UnityEngine.UI
{
	public class LayoutElement : EventSystems.UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
	}

	public abstract class LayoutGroup : EventSystems.UIBehaviour { }

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		/// <summary>Active, non-ignored children stacked: each one's preferred height (LayoutElement, else its rect height) plus the spacing between.</summary>
		public float preferredHeight
		{
			// This stub recomputes the height on every read and adds no padding, unlike Unity,
			// which returns the value cached by its last layout pass, padding included.
			get
			{
				float total = 0f; int n = 0;
				foreach (Transform child in transform)
				{
					if (!child.gameObject.activeInHierarchy) continue;
					var le = child.GetComponent<LayoutElement>();
					if (le != null && le.ignoreLayout) continue;
					var rt = child as RectTransform;
					float h = le != null && le.preferredHeight >= 0f ? le.preferredHeight : (le != null && le.minHeight >= 0f ? le.minHeight : (rt != null ? rt.rect.height : 0f));
					total += h; n++;
				}
				return total + spacing * Mathf.Max(0, n - 1);
			}
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;
	}
}
