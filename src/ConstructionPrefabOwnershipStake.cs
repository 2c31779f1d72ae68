/*
 * Ownership stake placement on the server. Each ownership cell allows only one stake; a claimed
 * cell alerts the placing player and blocks the build. A deployed stake authorizes the player who
 * placed it.
 */
using UnityEngine;

public class ConstructionPrefabOwnershipStake : ConstructionPrefabServer
{
	public override bool HasBuildAuthority()
	{
		// The cell is looked up at the position where the piece would attach, not at the mover's
		// own position.
		var stakeCell = ConstructionUtilities.GetOwnershipCell(Mover.GetTargetAttachmentPoint().Position);

		OwnershipStakeServer existingStake;
		Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(stakeCell, out existingStake);
		if(existingStake == null)
			return true;

		Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Land Already Claimed", networkView.owner);
		return false;
	}

	protected override void PostDeploy(GameObject deployedObject)
	{
		if (deployedObject != null)
		{
			OwnershipStakeServer ownershipStake = deployedObject.GetComponent<OwnershipStakeServer>();
			if (ownershipStake != null)
				ownershipStake.Authorize(
					Singleton<GameManager>.Instance.GetIdentity(OwnerPlayer.HNetworkView().owner),
					OwnerPlayer.gameObject);
		}
	}
}
