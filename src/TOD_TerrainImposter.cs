/*
 * Holds ground and wall colour gradients, each created inline so neither starts out null.
 */
using System;
using UnityEngine;

[SDKScript]
[Serializable]
public class TOD_TerrainImposter {
	
	public Gradient GroundColor = new Gradient();
	public Gradient WallColor = new Gradient();
	
}
