/*
 * Stateless 2D damped spring: the caller owns the current value and velocity and passes them by
 * ref, with the target, each frame. Steps are split at 0.05 seconds and integrated with
 * Runge-Kutta, and both results pass through FixNan before being written back.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public class SpringVector2
{
	public float Stiffness;

	public float Damping;

	public Vector2 MaxValue;

	public Vector2 MinValue;

	/// <summary>
	/// No default is set here, so Mass starts at 0 and dv divides by it; it must be given a value.
	/// </summary>
	public float Mass;

	public const float MINSTEP = 0.05f;

	public void RK4Spring(Vector2 target, ref Vector2 current, ref Vector2 velocity, float deltaTime)
	{
		while (deltaTime > 0.05f)
		{
			RK4Spring_Internal(target, ref current, ref velocity, 0.05f);
			deltaTime -= 0.05f;
		}
		RK4Spring_Internal(target, ref current, ref velocity, deltaTime);
	}

	public void RK4Spring_Internal(Vector2 target, ref Vector2 current, ref Vector2 velocity, float deltaTime)
	{
		// Integrates the offset from the target, so the rest point is zero on each axis.
		Vector2 offset = current - target;
		Vector2 x = offset;
		Vector2 v = velocity;
		float step = deltaTime;
		float t = 0f;
		Vector2 k1x = dx(t, x, v);
		Vector2 k1v = dv(t, x, v);
		x = offset + step / 2f * k1x;
		v = velocity + step / 2f * k1v;
		Vector2 k2x = dx(t + step / 2f, x, v);
		Vector2 k2v = dv(t + step / 2f, x, v);
		x = offset + step / 2f * k2x;
		v = velocity + step / 2f * k2v;
		Vector2 k3x = dx(t + step / 2f, x, v);
		Vector2 k3v = dv(t + step / 2f, x, v);
		x = offset + step * k3x;
		v = velocity + step * k3v;
		Vector2 k4x = dx(t + step, x, v);
		Vector2 k4v = dv(t + step, x, v);
		offset += step / 6f * (k1x + k2x * 2f + k3x * 2f + k4x);
		velocity += step / 6f * (k1v + k2v * 2f + k3v * 2f + k4v);
		current = offset + target;
		current = current.FixNan();
		velocity = velocity.FixNan();
	}

	private Vector2 dv(float t, Vector2 x, Vector2 v)
	{
		return (0f - Stiffness) / Mass * x - Damping / Mass * v;
	}

	private Vector2 dx(float t, Vector2 x, Vector2 v)
	{
		return v;
	}
}
