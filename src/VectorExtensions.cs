using System;
using UnityEngine;

/// <summary>
/// Swizzles, NaN checks and packing for vectors.
/// </summary>
public static class VectorExtensions
{
	public static Vector2 xz(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector2 xy(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static Vector2 yz(this Vector3 v)
	{
		return new Vector2(v.y, v.z);
	}

	/// <summary>
	/// The largest or smallest component.
	/// </summary>
	public static float Max(this Vector3 v)
	{
		return Mathf.Max(v.x, Mathf.Max(v.y, v.z));
	}

	public static float Min(this Vector3 v)
	{
		return Mathf.Min(v.x, Mathf.Min(v.y, v.z));
	}

	public static float Max(this Vector2 v)
	{
		return Mathf.Max(v.x, v.y);
	}

	public static float Min(this Vector2 v)
	{
		return Mathf.Min(v.x, v.y);
	}

	/// <summary>
	/// A ground-plane (x, z) pair back in 3-D at height y.
	/// </summary>
	public static Vector3 x0z(this Vector2 v, float y = 0f)
	{
		return new Vector3(v.x, y, v.y);
	}

	/// <summary>
	/// The vector with y dropped, on the ground plane.
	/// </summary>
	public static Vector3 Flatten(this Vector3 v)
	{
		return new Vector3(v.x, 0f, v.z);
	}

	public static Vector2 Round(this Vector2 v)
	{
		return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
	}

	public static bool IsNan(this Vector3 v)
	{
		return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
	}

	/// <summary>
	/// NaN components become 0.
	/// </summary>
	public static Vector3 FixNan(this Vector3 v)
	{
		return new Vector3(float.IsNaN(v.x) ? 0f : v.x, float.IsNaN(v.y) ? 0f : v.y, float.IsNaN(v.z) ? 0f : v.z);
	}

	public static Vector2 FixNan(this Vector2 v)
	{
		return new Vector2(float.IsNaN(v.x) ? 0f : v.x, float.IsNaN(v.y) ? 0f : v.y);
	}

	/// <summary>
	/// Euler angles from 0..360 mapped to -180..180, so limits can be applied symmetrically.
	/// </summary>
	public static Vector3 Clamp360Ranges(this Vector3 euler)
	{
		return new Vector3(SignedAngle(euler.x), SignedAngle(euler.y), SignedAngle(euler.z));
	}

	private static float SignedAngle(float angle)
	{
		angle = Mathfx.Clamp360(angle);
		return angle > 180f ? angle - 360f : angle;
	}

	/// <summary>
	/// The construction cell key of a world position (see ConstructionUtilities.GetCell).
	/// </summary>
	public static long GetCell(this Vector3 position)
	{
		return ConstructionUtilities.GetCell(position);
	}

	/// <summary>
	/// Packs a vector into 32 bits: its length as a half-precision float in the high 16 bits and
	/// its direction, octahedron-encoded at 8 bits per axis, in the low 16. The direction is good
	/// to about a degree; UnPackVectorFromUInt reverses it.
	/// </summary>
	public static uint PackVectorToUInt(this Vector3 v)
	{
		float length = v.magnitude;
		ushort lengthBits = BitConverter.HalfToUInt16Bits((Half)length);
		if (length < 1e-8f || float.IsNaN(length))
		{
			return (uint)lengthBits << 16;
		}
		float x = v.x / length;
		float y = v.y / length;
		float z = v.z / length;
		float sum = Math.Abs(x) + Math.Abs(y) + Math.Abs(z);
		float u = x / sum;
		float w = z / sum;
		if (y < 0f)
		{
			float fu = (1f - Math.Abs(w)) * (u >= 0f ? 1f : -1f);
			float fw = (1f - Math.Abs(u)) * (w >= 0f ? 1f : -1f);
			u = fu;
			w = fw;
		}
		uint ub = (uint)Mathf.RoundToInt((u * 0.5f + 0.5f) * 255f);
		uint wb = (uint)Mathf.RoundToInt((w * 0.5f + 0.5f) * 255f);
		return ((uint)lengthBits << 16) | (ub << 8) | wb;
	}

	public static Vector3 UnPackVectorFromUInt(this uint packed)
	{
		float length = (float)BitConverter.UInt16BitsToHalf((ushort)(packed >> 16));
		if (length == 0f)
		{
			return Vector3.zero;
		}
		float u = ((packed >> 8) & 0xFF) / 255f * 2f - 1f;
		float w = (packed & 0xFF) / 255f * 2f - 1f;
		float y = 1f - Math.Abs(u) - Math.Abs(w);
		if (y < 0f)
		{
			float fu = (1f - Math.Abs(w)) * (u >= 0f ? 1f : -1f);
			float fw = (1f - Math.Abs(u)) * (w >= 0f ? 1f : -1f);
			u = fu;
			w = fw;
		}
		return new Vector3(u, y, w).normalized * length;
	}
}
