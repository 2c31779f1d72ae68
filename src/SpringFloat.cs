/*
 * Float version of the same damped spring. Update pulls CurrentValue toward TargetValue with
 * Runge-Kutta steps of at most 0.05 seconds, clamps the result into [MinValue, MaxValue] and
 * zeroes velocity when clamped. If a step produces NaN or infinity, the stored target and value
 * are both reset to zero.
 */
using System;
using UnityEngine;
[Serializable]
[SDKScript]
public class SpringFloat
{
	public float CurrentValue;

	public float TargetValue;

	public float Velocity;

	public const float MINSTEP = 0.05f;

	public float Stiffness = 3f;

	public float Damping = 0.77f;

	public float MaxValue = 1.1f;

	public float MinValue = -0.1f;

	public float MaxVelocity = float.MaxValue;

	public float MinVelocity = 0.01f;

	public float Mass = 1f;

	public SpringFloat(float initialValue)
	{
		CurrentValue = initialValue;
		TargetValue = initialValue;
	}

	public void Update(float deltaTime)
	{
		RK4Spring(TargetValue, ref CurrentValue, ref Velocity, deltaTime);
	}

	public void AddForce(float force)
	{
		Velocity += force;
	}

	public void RK4Spring(float target, ref float current, ref float velocity, float deltaTime)
	{
		// A zero deltaTime skips the loop and still runs one step, which leaves motion unchanged
		// and only reapplies the clamp.
		while (deltaTime > 0.05f)
		{
			RK4Spring_Internal(target, ref current, ref velocity, 0.05f);
			deltaTime -= 0.05f;
		}
		RK4Spring_Internal(target, ref current, ref velocity, deltaTime);
	}

	public void RK4Spring_Internal(float target, ref float current, ref float velocity, float deltaTime)
	{
		float offset = current - target;
		float x = offset;
		float v = velocity;
		float step = deltaTime;
		float t = 0f;
		float k1x = dx(t, x, v);
		float k1v = dv(t, x, v);
		x = offset + step / 2f * k1x;
		v = velocity + step / 2f * k1v;
		float k2x = dx(t + step / 2f, x, v);
		float k2v = dv(t + step / 2f, x, v);
		x = offset + step / 2f * k2x;
		v = velocity + step / 2f * k2v;
		float k3x = dx(t + step / 2f, x, v);
		float k3v = dv(t + step / 2f, x, v);
		x = offset + step * k3x;
		v = velocity + step * k3v;
		float k4x = dx(t + step, x, v);
		float k4v = dv(t + step, x, v);
		offset += step / 6f * (k1x + k2x * 2f + k3x * 2f + k4x);
		velocity += step / 6f * (k1v + k2v * 2f + k3v * 2f + k4v);
		offset += target;
		current = Mathf.Clamp(offset, MinValue, MaxValue);
		// Velocity is dropped only when clamping changed the value, so the spring does not keep
		// driving into the bound on later steps.
		if (!Mathf.Approximately(offset, current))
		{
			velocity = 0f;
		}
		// The reset writes the fields, not the ref arguments; through Update they are the same
		// variables, but a direct call with other variables still resets this object's fields.
		// Velocity is kept.
		if (float.IsNaN(current) || float.IsInfinity(current))
		{
			TargetValue = 0f;
			CurrentValue = 0f;
		}
	}

	private float dv(float t, float x, float v)
	{
		return (0f - Stiffness) / Mass * x - Damping / Mass * v;
	}

	private float dx(float t, float x, float v)
	{
		return v;
	}

	public bool IsResting()
	{
		return Mathf.Abs(Velocity) < 0.001f && Mathf.Approximately(TargetValue, CurrentValue);
	}
}
