/*
 * Server side of the removal tool. Deploy reads the target point from the mover and looks up the
 * structure registered at that point's cell. It then checks the lock state and build permission,
 * announces the deploy to all clients, moves the structure's inventory to the remover, removes the
 * attachment and hands back the item it returns. ValidatePosition is bypassed, because Deploy
 * makes its own checks.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemovalConstructionItem : ConstructionPrefabServer
{
	public List<AttachmentPoint> AttachmentPoint;

	public RemovalConstructionItem()
	{
	}

	public override List<AttachmentPoint> GetCurrentLocalPoints()
	{
		return AttachmentPoint;
	}

	public override void SetAttachmentIdentifier(ConstructionAttachmentIdentifier identifier)
	{
	}

	protected override bool HasDuplicateRemovalPoint()
	{
		return false;
	}

	public override bool Deploy(out GameObject newObject)
	{
		newObject = null;
		AttachmentPoint targetAttachmentPoint = Mover.GetTargetAttachmentPoint();
		long cell = ConstructionUtilities.GetCell(targetAttachmentPoint.Position);
		RotationKeyAttachmentMapping removalPoints;
		// A cell with no entry and a locked cell both send the same invalid-point alert to the
		// owning player.
		if (!Singleton<ConstructionManager>.Instance.AttachmentPoints[AttachmentPointTypeManager.Get("RemovalPoint")].TryGetValue(cell, out removalPoints) || Singleton<ConstructionManager>.Instance.IsAttachmentLocked(cell))
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Invalid Removal Point", networkView.owner);
			return false;
		}
		// A cell entry with no structure left fails without an alert.
		if (removalPoints == null || removalPoints.GetCount() == 0)
		{
			return false;
		}
		// GetFirst picks the first filled rotation slot, in the mapping's fixed order.
		StructureAttachmentPoint first = removalPoints.GetFirst();
		Inventory removerInventory = OwnerPlayer.gameObject.GetComponent<Inventory>();
		if (!HasBuildAuthority())
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/No Build Permission", networkView.owner);
			return false;
		}
		RPC("RPCOnDeploy", uLink.RPCMode.All);
		Inventory structureInventory = first.Structure.GetGameObject().GetComponent<Inventory>();
		if (structureInventory != null)
		{
			structureInventory.GiveAllTo(removerInventory, false);
		}
		ItemObject itemObject = first.Structure.RemoveAttachmentServer(targetAttachmentPoint.Position, true);
		if (itemObject != null)
		{
			Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(itemObject, removerInventory);
		}
		Mover.ResetInternal();
		return true;
	}

	public override bool HasBuildAuthority()
	{
		OwnershipStakeServer ownershipStakeServer;
		AttachmentPoint targetAttachmentPoint = Mover.GetTargetAttachmentPoint();
		Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionUtilities.GetOwnershipCell(targetAttachmentPoint.Position), out ownershipStakeServer);
		// A cell with no ownership stake is open to anyone.
		if (ownershipStakeServer == null)
		{
			return true;
		}
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(networkView.owner);
		if (ownershipStakeServer.IsBuildAuthorized(identity, false))
		{
			return true;
		}
		return false;
	}

	protected override bool ValidatePosition()
	{
		return true;
	}
}
