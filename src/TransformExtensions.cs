using UnityEngine;

/// <summary>
/// Hierarchy search, layers and TRS matrices for transforms, and the world rect of a RectTransform.
/// </summary>
public static class TransformExtensions
{
	/// <summary>
	/// A descendant with the given name at any depth (breadth first), or null.
	/// </summary>
	public static Transform FindDeepChild(this Transform parent, string name)
	{
		var queue = new System.Collections.Generic.Queue<Transform>();
		queue.Enqueue(parent);
		while (queue.Count > 0)
		{
			Transform current = queue.Dequeue();
			for (int i = 0; i < current.childCount; i++)
			{
				Transform child = current.GetChild(i);
				if (child.name == name)
				{
					return child;
				}
				queue.Enqueue(child);
			}
		}
		return null;
	}

	public static void SetLayerRecursive(this Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).SetLayerRecursive(layer);
		}
	}

	public static Matrix4x4 GetLocalTRS(this Transform transform)
	{
		return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
	}

	public static Matrix4x4 GetGlobalTRS(this Transform transform)
	{
		return Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
	}

	public static void ApplyLocalTRSMatrix(this Transform transform, Matrix4x4 trs)
	{
		transform.localPosition = trs.GetPosition();
		transform.localRotation = trs.GetRotation();
		transform.localScale = trs.GetScale();
	}

	/// <summary>
	/// Places the transform in world space; the scale is divided by the parent's so the world
	/// scale matches.
	/// </summary>
	public static void ApplyTRSMatrix(this Transform transform, Matrix4x4 trs)
	{
		transform.position = trs.GetPosition();
		transform.rotation = trs.GetRotation();
		Vector3 scale = trs.GetScale();
		Transform parent = transform.parent;
		if (parent != null)
		{
			Vector3 parentScale = parent.lossyScale;
			scale = new Vector3(
				parentScale.x != 0f ? scale.x / parentScale.x : scale.x,
				parentScale.y != 0f ? scale.y / parentScale.y : scale.y,
				parentScale.z != 0f ? scale.z / parentScale.z : scale.z);
		}
		transform.localScale = scale;
	}

	/// <summary>
	/// The rect spanned by the world-space corners (x, y).
	/// </summary>
	public static Rect GetWorldRect(this RectTransform rectTransform)
	{
		Vector3[] corners = new Vector3[4];
		rectTransform.GetWorldCorners(corners);
		Vector2 min = new Vector2(Mathf.Min(corners[0].x, corners[2].x), Mathf.Min(corners[0].y, corners[2].y));
		Vector2 max = new Vector2(Mathf.Max(corners[0].x, corners[2].x), Mathf.Max(corners[0].y, corners[2].y));
		return new Rect(min, max - min);
	}
}
