/*
 * Client mirror of a server-simulated rigidbody. ReadServerUpdate stores position, rotation and a
 * rest flag per tick. UpdateToTick interpolates between neighbouring snapshots while the body
 * moves. On reaching a rest snapshot it freezes the transform and sets IsResting, which stops
 * interpolation until a moving packet arrives and UnRest clears it.
 */
using System;
using UnityEngine;

[SDKScript]
public class NetMovementRigidBodyProxy : NetworkEntityComponentBase
{
	private Transform _transform;

	public HistoryBufferNonSeq<NetMovementRigidBodyProxyState> _history;

	public bool IsResting;

	private Vector3 _correctionOffset;

	public void Awake()
	{
		_history = new HistoryBufferNonSeq<NetMovementRigidBodyProxyState>();
		_transform = GetComponent<Transform>();
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		IsResting = false;
		_history.Clear();
		_correctionOffset = Vector3.zero;
	}

	public void ReadServerUpdate(int time, bool restFrame, uLink.BitStream stream, uLink.NetworkMessageInfo info)
	{
		Vector3 position = stream.ReadVector3();
		Quaternion rotation = stream.ReadQuaternion();
		if (!float.IsNaN(position.x) && !float.IsNaN(position.y) && !float.IsNaN(position.z))
		{
			NetMovementRigidBodyProxyState forSave = _history.GetForSave(time);
			if (forSave != null)
			{
				forSave.Position = position;
				forSave.Rotation = rotation;
				forSave.IsResting = restFrame;
				// A moving packet that arrives while resting wakes the proxy.
				if (IsResting && !restFrame)
				{
					UnRest(time);
				}
			}
		}
	}

	/// <summary>
	/// Pulls the earlier neighbouring snapshot's time forward to max(unRestTime - 6, EntityTime),
	/// so interpolation resumes near the present. Example: unRestTime 200 and EntityTime 190 give
	/// 194.
	/// </summary>
	private void UnRest(int unRestTime)
	{
		IsResting = false;
		_history.FindTime(NetworkManager.EntityTimeFluid, out var _, out var ch);
		if (ch != null)
		{
			ch.Time = Math.Max((float)unRestTime - 6f, (float)NetworkManager.EntityTime);
		}
	}

	public void UpdateToTick(double EntityTimeFluid)
	{
		int tick = (int)EntityTimeFluid;
		double frac = EntityTimeFluid - (double)tick;
		if (!IsResting)
		{
			if (_history.FindTime(EntityTimeFluid, out var ch, out var ch2) || (ch != null && ch2 != null))
			{
				if (ch == ch2)
				{
					_transform.position = ch2.Data.Position;
					_transform.rotation = ch2.Data.Rotation;
				}
				else if (!(ch2.Data.Position.sqrMagnitude < 1f) && !(ch.Data.Position.sqrMagnitude < 1f))
				{
					double time = ch2.Time;
					// Example: snapshots at ticks 100 and 104 with time 101.5 give t = 1.5 / 4 =
					// 0.375.
					double elapsed = (double)tick - time + frac;
					double duration = ch.Time - time;
					float t = (float)(elapsed / duration);
					_transform.position = Vector3.Lerp(ch2.Data.Position, ch.Data.Position, t) + _correctionOffset;
					_transform.rotation = Quaternion.Lerp(ch2.Data.Rotation, ch.Data.Rotation, t);
				}
			}
			else if (ch2 != null && ch2.Data != null && ch2.Data.IsResting)
			{
				_transform.position = ch2.Data.Position;
				_transform.rotation = ch2.Data.Rotation;
				IsResting = true;
			}
		}
	}

	/// <summary>
	/// Angles above 180° are made negative to turn the short way before scaling. Example: 270°
	/// scaled by 0.5 becomes -90°, then -45°.
	/// </summary>
	private Quaternion ScaleQuaternion(Quaternion input, float scaleFactor)
	{
		input.ToAngleAxis(out var angle, out var axis);
		if (angle > 180f)
		{
			angle -= 360f;
		}
		angle *= scaleFactor;
		return Quaternion.AngleAxis(angle, axis);
	}

	/// <summary>
	/// Ready once the buffer's head index passes 1, or when at rest.
	/// </summary>
	public bool IsReady()
	{
		return _history.HeadIndex() > 1 || IsResting;
	}
}
