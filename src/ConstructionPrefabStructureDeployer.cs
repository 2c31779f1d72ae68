/*
 * Deploys starter bases under their own authority rule. A player may deploy at most the server's
 * MaxStarterBaseDeployments, and only onto unclaimed cells. A successful deploy raises the
 * player's count and assigns the deployer an owner.
 */
using UnityEngine;

public class ConstructionPrefabStructureDeployer : ConstructionPrefabServer
{
	protected override void PostDeploy(GameObject deployedObject)
	{
		if (deployedObject == null)
		{
			return;
		}
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(base.OwnerPlayer.HNetworkView().owner);
		// The count rises only after a deploy yields an object; with a maximum of 1, count 0
		// passes, and once it becomes 1 the next attempt is refused.
		identity.StarterBaseCount++;
		deployedObject.GetComponent<StructureDeployer>().SetOwner(Singleton<GameManager>.Instance.GetIdentity(base.OwnerPlayer.HNetworkView().owner));
	}
	
	/// <summary>
	/// Replaces the base rule entirely: placement properties are not consulted, and a claimed cell
	/// always refuses whatever the player's rights there.
	/// </summary>
	public override bool HasBuildAuthority()
	{
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(base.OwnerPlayer.HNetworkView().owner);
		if (identity.StarterBaseCount >= Singleton<GameManager>.Instance.ServerConfig.MaxStarterBaseDeployments)
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Start Base Limit Reached", base.networkView.owner);
			return false;
		}
		OwnershipStakeServer ownershipStakeServer;
		Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionUtilities.GetOwnershipCell(this.Mover.GetTargetAttachmentPoint().Position), out ownershipStakeServer);
		if (ownershipStakeServer == null)
		{
			return true;
		}
		Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Land Already Claimed", base.networkView.owner);
		return false;
	}
}
