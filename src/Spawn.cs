/*
 * Serialisable spawn position with a range.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public struct Spawn
{
	public Vector3 Position;

	public float Range;
}
