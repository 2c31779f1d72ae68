/*
 * Accepts a placement only when an ownership stake with a territory control totem is found in the
 * 3x3 block of ownership cells around this object.
 */
using UnityEngine;

public class ConstructionPrefabTerritoryControlValidator : ConstructionPrefabValidatorBase
{
	public ConstructionPrefabTerritoryControlValidator()
	{
	}

	public override bool IsValid()
	{
		float cellSize = ConstructionUtilities.OWNERSHIP_GRID_SIZE;
		Vector3 position = transform.position;
		for (int i = -1; i < 2; i++)
		{
			for (int j = -1; j < 2; j++)
			{
				// With i = -1 and j = 1 the sample point lies one cell back and one cell left
				// along the world axes.
				OwnershipStakeServer ownerStake = Singleton<ConstructionManager>.Instance.GetOwnerStake(position + Vector3.forward * (float)i * cellSize + Vector3.left * (float)j * cellSize);
				if (ownerStake != null && ownerStake.IsTerritoryControlTotem)
				{
					return true;
				}
			}
		}
		return false;
	}

	public override void AddAttachment(IConstructionAttachment attachment)
	{
	}
}
