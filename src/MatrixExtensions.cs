/*
 * Reads the parts of a translation-rotation-scale matrix: position from the fourth column,
 * rotation from the third and second columns taken as forward and up, and scale from the lengths
 * of the first three columns.
 */
using UnityEngine;

/// <summary>
/// Position, rotation and scale of a TRS matrix.
/// </summary>
public static class MatrixExtensions
{
	public static Vector3 GetPosition(this Matrix4x4 m)
	{
		return new Vector3(m.m03, m.m13, m.m23);
	}

	public static Quaternion GetRotation(this Matrix4x4 m)
	{
		Vector4 forward = m.GetColumn(2);
		Vector4 up = m.GetColumn(1);
		return Quaternion.LookRotation(new Vector3(forward.x, forward.y, forward.z), new Vector3(up.x, up.y, up.z));
	}

	public static Vector3 GetScale(this Matrix4x4 m)
	{
		Vector4 c0 = m.GetColumn(0);
		Vector4 c1 = m.GetColumn(1);
		Vector4 c2 = m.GetColumn(2);
		return new Vector3(new Vector3(c0.x, c0.y, c0.z).magnitude, new Vector3(c1.x, c1.y, c1.z).magnitude, new Vector3(c2.x, c2.y, c2.z).magnitude);
	}
}
