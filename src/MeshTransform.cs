/*
 * Serialisable mesh with offset, rotation and scale vectors.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public struct MeshTransform
{
	public Mesh Mesh;

	public Vector3 Offset;

	public Vector3 Rotation;

	public Vector3 Scale;
}
