/*
 * 3D damped spring that keeps its own CurrentValue, TargetValue and Velocity. Update advances them
 * with Runge-Kutta steps of at most 0.05 seconds, and AddForce adds to Velocity directly.
 * RK4Spring can also run on other variables passed by ref. If a step yields NaN, the stored target
 * and value are reset to zero.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public class SpringVector3
{
	public Vector3 CurrentValue;

	public Vector3 TargetValue;

	public Vector3 Velocity;

	public float Stiffness;

	public float Damping;

	public Vector3 MaxValue;

	public Vector3 MinValue;

	public Vector3 MaxVelocity;

	public Vector3 MinVelocity;

	/// <summary>
	/// Mass has no default, so it starts at 0 while dv divides by it; it has to be set in the
	/// inspector or by code.
	/// </summary>
	public float Mass;

	public const float MINSTEP = 0.05f;

	public SpringVector3(Vector3 initialValue)
	{
		CurrentValue = initialValue;
		TargetValue = initialValue;
	}

	public void Update(float deltaTime)
	{
		RK4Spring(TargetValue, ref CurrentValue, ref Velocity, deltaTime);
	}

	public void AddForce(Vector3 force)
	{
		Velocity += force;
	}

	public void RK4Spring(Vector3 target, ref Vector3 current, ref Vector3 velocity, float deltaTime)
	{
		while (deltaTime > 0.05f)
		{
			RK4Spring_Internal(target, ref current, ref velocity, 0.05f);
			deltaTime -= 0.05f;
		}
		RK4Spring_Internal(target, ref current, ref velocity, deltaTime);
	}

	public void RK4Spring_Internal(Vector3 target, ref Vector3 current, ref Vector3 velocity, float deltaTime)
	{
		Vector3 offset = current - target;
		Vector3 x = offset;
		Vector3 v = velocity;
		float step = deltaTime;
		float t = 0f;
		Vector3 k1x = dx(t, x, v);
		Vector3 k1v = dv(t, x, v);
		x = offset + step / 2f * k1x;
		v = velocity + step / 2f * k1v;
		Vector3 k2x = dx(t + step / 2f, x, v);
		Vector3 k2v = dv(t + step / 2f, x, v);
		x = offset + step / 2f * k2x;
		v = velocity + step / 2f * k2v;
		Vector3 k3x = dx(t + step / 2f, x, v);
		Vector3 k3v = dv(t + step / 2f, x, v);
		x = offset + step * k3x;
		v = velocity + step * k3v;
		Vector3 k4x = dx(t + step, x, v);
		Vector3 k4v = dv(t + step, x, v);
		offset += step / 6f * (k1x + k2x * 2f + k3x * 2f + k4x);
		velocity += step / 6f * (k1v + k2v * 2f + k3v * 2f + k4v);
		current = offset + target;
		// The reset writes the fields rather than the ref arguments and leaves Velocity unchanged.
		if (current.IsNan())
		{
			TargetValue = Vector3.zero;
			CurrentValue = Vector3.zero;
		}
	}

	private Vector3 dv(float t, Vector3 x, Vector3 v)
	{
		return (0f - Stiffness) / Mass * x - Damping / Mass * v;
	}

	private Vector3 dx(float t, Vector3 x, Vector3 v)
	{
		return v;
	}
}
