/*
 * Server driver for waypoint movement. On start it seeds the path position from the transform and
 * collects the ISensor components. Each FixedUpdate evaluates the path at Time.time and copies
 * position and facing onto the transform and every sensor.
 */
using UnityEngine;

public class NetMovementDeterministicWaypointServer : NetMovementDeterministicWaypointCommon
{
	private ISensor[] _sensors;

	protected override void NetworkStart()
	{
		base.NetworkStart();
		PathState.Position = Transform.position;
		_sensors = base.gameObject.GetComponentsByInterface<ISensor>();
	}

	public void OnDead()
	{
		// Stops the path and parks the transform at the world origin.
		Stop();
		Transform.position = Vector3.zero;
	}

	public void FixedUpdate()
	{
		float time = Time.time;
		// Nothing is written while stopped, so the transform keeps its last pose.
		if (UpdateToTime(time))
		{
			Transform.position = PathState.Position;
			CalculateAngle(time);
			Transform.rotation = PathState.Rotation;
			for (int i = 0; i < _sensors.Length; i++)
			{
				_sensors[i].SetRotation(PathState.Rotation);
			}
		}
	}
}
