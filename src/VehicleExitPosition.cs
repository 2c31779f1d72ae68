/*
 * Serialisable vehicle exit position with a flag to cast it to the ground.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public struct VehicleExitPosition
{
	public Vector3 Position;

	public bool CastToGround;
}
