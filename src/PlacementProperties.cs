/*
 * Serializable per-attachment placement settings read by the movers, proxy and server checks for
 * springing, resource cost, ownership rules and cell visualisation.
 */
using System;
using UnityEngine;

[Serializable]
[SDKScript]
public class PlacementProperties
{
	public bool UseSpring;

	public float HoldDistance;

	public bool IsSeedItem;

	public bool NeedsAttachmentScan;
	
	public bool UseResourceCost;
	
	public ItemGeneratorStaticAsset ResourceCostItem;
	
	public int ResourceCostCount;

	public bool RequiresAuthority;

	/// <summary>
	/// Only has effect together with the prefab's AllowInNeutral.
	/// </summary>
	public bool AllowOnUnclaimedLand;

	public bool VisualizeOwnershipCell;

	public bool IgnoreComplexityLimit;

	public bool AllowInTerritoryControl;

	public bool IgnoreRankRequirements;

	public bool NoCellBoundary;

	public bool NeutralPlacementOverride;

	public Vector3 SnapOffset;
}
