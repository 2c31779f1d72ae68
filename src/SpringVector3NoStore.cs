/*
 * Stateless 3D damped spring that advances a caller-owned value and velocity by one Runge-Kutta
 * step toward a target, then passes both through FixNan.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public class SpringVector3NoStore
{
	public float Stiffness;

	public float Damping;

	public Vector3 MaxValue;

	public Vector3 MinValue;

	/// <summary>
	/// Mass has no default and dv divides by it, so it must be set.
	/// </summary>
	public float Mass;

	/// <summary>
	/// Unlike the other springs, deltaTime is not split into 0.05-second steps, so a long frame is
	/// integrated as one large step.
	/// </summary>
	public void RK4Spring(Vector3 target, ref Vector3 current, ref Vector3 velocity, float deltaTime)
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
		current = current.FixNan();
		velocity = velocity.FixNan();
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
