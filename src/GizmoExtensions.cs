using UnityEngine;

/// <summary>
/// Editor gizmo drawing.
/// </summary>
public static class GizmoExtensions
{
	/// <summary>
	/// The twelve edges of a box with the given centre, half-size and rotation, in the given colour.
	/// </summary>
	public static void DrawWireCube(Vector3 center, Vector3 extents, Quaternion rotation, Color color)
	{
		Color previousColor = Gizmos.color;
		Gizmos.color = color;
		Vector3[] corners = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			Vector3 local = new Vector3((i & 1) == 0 ? -extents.x : extents.x, (i & 2) == 0 ? -extents.y : extents.y, (i & 4) == 0 ? -extents.z : extents.z);
			corners[i] = center + rotation * local;
		}
		for (int i = 0; i < 8; i++)
		{
			for (int bit = 1; bit < 8; bit <<= 1)
			{
				if ((i & bit) == 0)
				{
					Gizmos.DrawLine(corners[i], corners[i | bit]);
				}
			}
		}
		Gizmos.color = previousColor;
	}
}
