using UnityEngine;

/// <summary>
/// Debug drawing and on-screen debug lines. A dumped line goes to the InstantDebug overlay under its
/// key and replaces the last dump with the same key, so per-frame values show as one updating line.
/// </summary>
public static class DebugHelper
{
	public static void Dump(string message, int key, DebugLoggingLevel level)
	{
		// While the overlay is off nothing is shown, so no overlay is made for the line.
		if (InstantDebug.IsDebug)
		{
			InstantDebug.Instance.SetData(key, message, level);
		}
	}

	public static void Dump(string message, DebugGroup group, DebugLoggingLevel level)
	{
		Dump(message, (int)group, level);
	}

	/// <summary>
	/// Draws the twelve edges of a box with the given centre, half-size and rotation.
	/// </summary>
	public static void DrawCube(Vector3 position, Vector3 extents, Quaternion rotation, Color color, float duration)
	{
		Vector3[] corners = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			Vector3 local = new Vector3((i & 1) == 0 ? -extents.x : extents.x, (i & 2) == 0 ? -extents.y : extents.y, (i & 4) == 0 ? -extents.z : extents.z);
			corners[i] = position + rotation * local;
		}
		for (int i = 0; i < 8; i++)
		{
			for (int bit = 1; bit < 8; bit <<= 1)
			{
				if ((i & bit) == 0)
				{
					Debug.DrawLine(corners[i], corners[i | bit], color, duration);
				}
			}
		}
	}
}
