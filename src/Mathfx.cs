using System;
using UnityEngine;

/// <summary>
/// Game maths helpers: tolerant comparisons, range tests, angle wrapping, clipping against planes
/// and intercept courses.
/// </summary>
public static class Mathfx
{
	private const float DEFAULT_TOLERANCE = 1e-5f;

	public static bool Approx(float a, float b, float tolerance = DEFAULT_TOLERANCE)
	{
		return Math.Abs(a - b) <= tolerance;
	}

	public static bool Approx(double a, double b, double tolerance)
	{
		return Math.Abs(a - b) <= tolerance;
	}

	/// <summary>
	/// Each component within tolerance.
	/// </summary>
	public static bool Approx(Vector3 a, Vector3 b, float tolerance)
	{
		return Approx(a.x, b.x, tolerance) && Approx(a.y, b.y, tolerance) && Approx(a.z, b.z, tolerance);
	}

	/// <summary>
	/// Removes the part of velocity going into the plane with the given normal, scaled by
	/// overbounce (1 slides along it, above 1 pushes slightly away), as in Quake's ClipVelocity.
	/// </summary>
	public static Vector3 QuakeClip(Vector3 velocity, Vector3 normal, float overbounce)
	{
		float backoff = Vector3.Dot(velocity, normal) * overbounce;
		return velocity - normal * backoff;
	}

	/// <summary>
	/// True when the plane passes through the box.
	/// </summary>
	public static bool IntersectsBounds(Plane plane, Bounds bounds)
	{
		Vector3 normal = plane.normal;
		Vector3 extents = bounds.extents;
		float radius = extents.x * Math.Abs(normal.x) + extents.y * Math.Abs(normal.y) + extents.z * Math.Abs(normal.z);
		float distance = Vector3.Dot(normal, bounds.center) + plane.distance;
		return Math.Abs(distance) <= radius;
	}

	/// <summary>
	/// An angle wrapped into 0..360.
	/// </summary>
	public static float Clamp360(float angle)
	{
		angle %= 360f;
		if (angle < 0f)
		{
			angle += 360f;
		}
		return angle;
	}

	public static int Clamp(int value, int min, int max)
	{
		return value < min ? min : (value > max ? max : value);
	}

	/// <summary>
	/// min &lt; value &lt; max.
	/// </summary>
	public static bool Between(float value, float min, float max)
	{
		return value > min && value < max;
	}

	/// <summary>
	/// min &lt;= value &lt;= max.
	/// </summary>
	public static bool BetweenInclusive(float value, float min, float max)
	{
		return value >= min && value <= max;
	}

	public static double Max(double a, double b)
	{
		return a > b ? a : b;
	}

	/// <summary>
	/// The lead to add to the target's position so a projectile of the given speed fired from
	/// shooterPosition meets a target moving at targetVelocity: the target's travel until impact,
	/// the flight time capped at maxTime. Without a solution (the target outruns the projectile)
	/// the straight-line flight time is used.
	/// </summary>
	public static Vector3 CalculateInterceptCourse(Vector3 targetPosition, Vector3 targetVelocity, Vector3 shooterPosition, float projectileSpeed, float maxTime)
	{
		Vector3 toTarget = targetPosition - shooterPosition;
		float distance = toTarget.magnitude;
		if (projectileSpeed <= 0f)
		{
			return Vector3.zero;
		}
		// |toTarget + v t| = s t  =>  (v.v - s^2) t^2 + 2 (toTarget.v) t + toTarget.toTarget = 0
		float a = Vector3.Dot(targetVelocity, targetVelocity) - projectileSpeed * projectileSpeed;
		float b = 2f * Vector3.Dot(toTarget, targetVelocity);
		float c = distance * distance;
		float time = distance / projectileSpeed;
		if (Math.Abs(a) < 1e-6f)
		{
			if (Math.Abs(b) > 1e-6f && -c / b > 0f)
			{
				time = -c / b;
			}
		}
		else
		{
			float discriminant = b * b - 4f * a * c;
			if (discriminant >= 0f)
			{
				float root = (float)Math.Sqrt(discriminant);
				float t1 = (-b - root) / (2f * a);
				float t2 = (-b + root) / (2f * a);
				float best = float.MaxValue;
				if (t1 > 0f)
				{
					best = t1;
				}
				if (t2 > 0f && t2 < best)
				{
					best = t2;
				}
				if (best < float.MaxValue)
				{
					time = best;
				}
			}
		}
		return targetVelocity * Math.Min(time, maxTime);
	}

	/// <summary>
	/// The fractional part, x - floor(x).
	/// </summary>
	public static float Frac(float x)
	{
		return x - (float)Math.Floor(x);
	}

	/// <summary>
	/// Quadratic ease-out over 0..1: fast at the start, settling at the end.
	/// </summary>
	public static float EaseOutCurve(float t)
	{
		t = Mathf.Clamp01(t);
		return 1f - (1f - t) * (1f - t);
	}

	/// <summary>
	/// The point on the line through origin along direction that lies nearest to point.
	/// </summary>
	public static Vector3 NearestPointDirection(Vector3 origin, Vector3 direction, Vector3 point)
	{
		direction.Normalize();
		return origin + direction * Vector3.Dot(point - origin, direction);
	}

	/// <summary>
	/// The point on segment a-b nearest to point.
	/// </summary>
	public static Vector3 GetClosestPointOnLineSegment3D(Vector3 a, Vector3 b, Vector3 point)
	{
		Vector3 segment = b - a;
		float lengthSquared = Vector3.Dot(segment, segment);
		if (lengthSquared < 1e-12f)
		{
			return a;
		}
		float t = Mathf.Clamp01(Vector3.Dot(point - a, segment) / lengthSquared);
		return a + segment * t;
	}

	/// <summary>
	/// -1 or 1 at random, e.g. to pick a side.
	/// </summary>
	public static float Flip()
	{
		return UnityEngine.Random.value < 0.5f ? -1f : 1f;
	}
}
