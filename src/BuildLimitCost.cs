/*
 * Serializable pairing of a structure cost type with an unsigned cost amount.
 */
using System;

[Serializable]
public struct BuildLimitCost
{
	public EStructureCostType Type;

	public uint Cost;
}
