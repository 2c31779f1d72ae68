/*
 * Limits players to one shack: placement fails while the owner already has one, and a deployed
 * shack is assigned to its placing player.
 */
using UnityEngine;

public class ConstructionPrefabShack : ConstructionPrefabServer
{
	protected override bool ValidatePosition()
	{
		if (ShackDynamicServer.GetPlayerShack(this.OwnerPlayerIdentity))
		{
			if (this.OwnerPlayerIdentity.ConnectedSession != null)
			{
				// The alert can only go to a connected session; otherwise a warning is logged, and
				// placement is refused either way.
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/ShackAlreadyOwned", this.OwnerPlayerIdentity.ConnectedSession.Player);
			}
			else
			{
				Debug.LogWarning("ConstructionPrefabShack PlayerIdentity.ConnectedSession was null somehow?");
			}
			return false;
		}
		return base.ValidatePosition();
	}

	protected override void PostDeploy(GameObject deployedObject)
	{
		if (deployedObject == null)
		{
			return;
		}
		// Null results from passive deploys are skipped above; only a dynamic shack gets an owner.
		deployedObject.GetComponent<ShackDynamicServer>().SetOwner(Singleton<GameManager>.Instance.GetIdentity(base.OwnerPlayer.HNetworkView().owner));
	}
}
