/*
 * Serializable volume: bounds with rotation, a layer, a mask with its override flag, and a bake
 * opt-out flag.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public struct ConstructionVolume
{
	public bool OverrideMask;

	public LayerMask Mask;

	public bool DontBake;

	public int Layer;

	public Bounds Bounds;

	public Quaternion Rotation;
}
