/*
 * Serializable container for a minimum and maximum speed.
 */
using System;

[SDKScript, Serializable]
public class GearCache
{
	public float MinSpeed;

	public float MaxSpeed;
}
