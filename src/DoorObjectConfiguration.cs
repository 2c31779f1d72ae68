/*
 * Serializable door setup: a transform, its box collider, and the open and closed rotations.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public struct DoorObjectConfiguration
{
	public Transform Transform;

	public BoxCollider Collider;

	public Quaternion OpenRotation;

	public Quaternion ClosedRotation;
}
