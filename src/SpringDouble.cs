/*
 * Damped spring in double precision that pulls CurrentValue toward TargetValue on each Update,
 * integrating position and velocity with a fourth-order Runge-Kutta step. Long frames are split
 * into steps of at most 0.05 seconds. Each step clamps the value into [MinValue, MaxValue] and
 * zeroes velocity when the clamp changes it. AddForce is an instant velocity kick, and IsResting
 * reports when both velocity and offset are negligible.
 */
using System;
using UnityEngine;
[Serializable]
[SDKScript]
public class SpringDouble
{
	public double CurrentValue;

	public double TargetValue;

	public double Velocity;

	public const float MINSTEP = 0.05f;

	public double Stiffness = 3.0;

	public double Damping = 0.7699999809265137;

	public double MaxValue = 1.100000023841858;

	public double MinValue = -0.10000000149011612;

	public double MaxVelocity = double.MaxValue;

	public double MinVelocity = 0.009999999776482582;

	public double Mass = 1.0;

	public SpringDouble(double initialValue)
	{
		CurrentValue = initialValue;
		TargetValue = initialValue;
	}

	public void Update(double deltaTime)
	{
		RK4Spring(TargetValue, ref CurrentValue, ref Velocity, deltaTime);
	}

	public void AddForce(double force)
	{
		Velocity += force;
	}

	public void RK4Spring(double target, ref double current, ref double velocity, double deltaTime)
	{
		// Example: deltaTime 0.12 runs two 0.05 steps and then one of about 0.02.
		while (deltaTime > 0.05000000074505806)
		{
			RK4Spring_Internal(target, ref current, ref velocity, 0.05000000074505806);
			deltaTime -= 0.05000000074505806;
		}
		RK4Spring_Internal(target, ref current, ref velocity, deltaTime);
	}

	public void RK4Spring_Internal(double target, ref double current, ref double velocity, double deltaTime)
	{
		// Integration runs on the offset from the target, whose rest point is zero, and the target
		// is added back afterwards.
		double offset = current - target;
		double x = offset;
		double v = velocity;
		double step = deltaTime;
		float t = 0f;
		double k1x = dx(t, x, v);
		double k1v = dv(t, x, v);
		x = offset + step / 2.0 * k1x;
		v = velocity + step / 2.0 * k1v;
		double k2x = dx(t + step / 2.0, x, v);
		double k2v = dv(t + step / 2.0, x, v);
		x = offset + step / 2.0 * k2x;
		v = velocity + step / 2.0 * k2v;
		double k3x = dx(t + step / 2.0, x, v);
		double k3v = dv(t + step / 2.0, x, v);
		x = offset + step * k3x;
		v = velocity + step * k3v;
		double k4x = dx(t + step, x, v);
		double k4v = dv(t + step, x, v);
		offset += step / 6.0 * (k1x + k2x * 2.0 + k3x * 2.0 + k4x);
		velocity += step / 6.0 * (k1v + k2v * 2.0 + k3v * 2.0 + k4v);
		offset += target;
		current = Math.Min(Math.Max(offset, MinValue), MaxValue);
		if (!Mathfx.Approx(offset, current, 0.0001))
		{
			velocity = 0.0;
		}
	}

	private double dv(double t, double x, double v)
	{
		// Damped-spring acceleration -(Stiffness/Mass)·x - (Damping/Mass)·v; with the defaults,
		// offset 1 at rest gives -3.
		return (0.0 - Stiffness) / Mass * x - Damping / Mass * v;
	}

	private double dx(double t, double x, double v)
	{
		return v;
	}

	public bool IsResting()
	{
		return Math.Abs(Velocity) < 0.0010000000474974513 && Mathfx.Approx(TargetValue, CurrentValue, 0.0001);
	}
}
