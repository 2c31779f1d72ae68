/*
 * Serialized ground cast settings for the ground cast validator: local cast points, a tolerance, a
 * reach and two layer masks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[SDKScript(Full = true)]
public class GroundCastValidationConfiguration
{
	public List<Vector3> Casts;

	public float BelowGroundTolerance;

	public float PositiveGroundCastDistance;

	public LayerMask CollideMask;

	public LayerMask ValidMask;

	public static int DefaultCollideMask = (int)LayerMaskManager.TerrainAndConstructions;

	public static int DefaultValidMask = 2097152;
}
