/*
 * Serializable data that pairs a layer mask with a list of no-build volumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BuildVolumeConfiguration
{
	public LayerMask LayerMask;

	public List<ConstructionVolume> NoBuildVolumes;
}
