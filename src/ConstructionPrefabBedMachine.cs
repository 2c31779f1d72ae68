/*
 * Bed placement on the server. Once a bed is deployed, the placing player becomes its owner and
 * the bed becomes that player's primary spawn.
 */
using UnityEngine;

public class ConstructionPrefabBedMachine : ConstructionPrefabServer
{
	public override bool HasBuildAuthority()
	{
		// Placement is refused when there are no current placement properties; otherwise the base
		// class decides.
		if (GetCurrentPlacementProperties() == null)
			return false;

		var stakeCell = ConstructionUtilities.GetOwnershipCell(Mover.GetTargetAttachmentPoint().Position);

		OwnershipStakeServer stake;
		Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(stakeCell, out stake);
		return base.HasBuildAuthority();
	}

	protected override void PostDeploy(GameObject deployedObject)
	{
		if (deployedObject != null)
		{
			BedMachineServer bedMachine = deployedObject.GetComponent<BedMachineServer>();
			if (bedMachine != null)
			{
				PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(OwnerPlayer.HNetworkView().owner);
				// SetOwner must come first, because SetStpawn ignores any identity that is not the
				// owner.
				bedMachine.SetOwner(identity);
				bedMachine.SetStpawn(identity);
			}
		}
	}
}
