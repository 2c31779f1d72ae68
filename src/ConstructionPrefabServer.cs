/*
 * Server-side construction prefab that carries out a placement. Deploy runs these checks in order:
 * build limit, fresh position validation, build authority and resource cost. It alerts the owner
 * on each refusal. Items are consumed only once every check passes. DeployWithStructure then
 * creates a networked dynamic object or a passive object in the cell's structure manager.
 * Afterwards all peers are told through RPCOnDeploy, and the PostDeploy hook lets subclasses act
 * on the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class ConstructionPrefabServer : ConstructionPrefab
{
	protected Vector3 LastPlacementPosition;

	protected int LastOwnerCell;

	protected DynamicStructure GetDynamicStructureManager(string prefabName)
	{
		DynamicStructure dynamicStructure;
		if (ConstructionManager.DynamicStructureManagerCache.TryGetValue(prefabName, out dynamicStructure))
		{
			return dynamicStructure;
		}
		DynamicStructure loadedStructure = ((GameObject)Resources.Load(prefabName)).GetComponent<DynamicStructure>();
		ConstructionManager.DynamicStructureManagerCache.Add(prefabName, loadedStructure);
		return loadedStructure;
	}

	private void LateDestroy()
	{
		Singleton<HNetworkManager>.Instance.NetDestroy(base.networkView);
	}

	/// <summary>
	/// Refusals for unclaimed land or restricted territory send an alert to the owner.
	/// Territory-control stakes need AllowInTerritoryControl as well as authorization.
	/// IgnoreRankRequirements from the placement properties is passed to every stake check.
	/// </summary>
	public virtual bool HasBuildAuthority()
	{
		PlacementProperties currentPlacementProperties = this.GetCurrentPlacementProperties();
		if (currentPlacementProperties == null)
		{
			return false;
		}
		if (!currentPlacementProperties.RequiresAuthority)
		{
			return true;
		}
		OwnershipStakeServer ownershipStakeServer;
		Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionUtilities.GetOwnershipCell(this.Mover.GetTargetAttachmentPoint().Position), out ownershipStakeServer);
		if (ownershipStakeServer == null)
		{
			bool allowed = (currentPlacementProperties.AllowOnUnclaimedLand && this.AllowInNeutral) || currentPlacementProperties.NeutralPlacementOverride;
			if (!allowed)
			{
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Land Not Owned", base.networkView.owner);
			}
			return allowed;
		}
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(base.networkView.owner);
		if (ownershipStakeServer.IsTerritoryControlTotem)
		{
			if (!currentPlacementProperties.AllowInTerritoryControl)
			{
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Restricted Build Area", base.networkView.owner);
			}
			return currentPlacementProperties.AllowInTerritoryControl && ownershipStakeServer.IsBuildAuthorized(identity, currentPlacementProperties.IgnoreRankRequirements);
		}
		return ownershipStakeServer.IsBuildAuthorized(identity, currentPlacementProperties.IgnoreRankRequirements);
	}

	/// <summary>
	/// Receives the object from DeployWithStructure, which is null for passive attachments.
	/// </summary>
	protected virtual void PostDeploy(GameObject deployedObject)
	{
	}

	public virtual bool Deploy(out GameObject newObject)
	{
		newObject = null;
		IConstructionAttachment constructionAttachment;
		if (!this.CurrentAttachments.TryGetValue(this.CurrentFocusedType, out constructionAttachment))
		{
			return false;
		}
		ConstructionManager instance = Singleton<ConstructionManager>.Instance;
		AttachmentPoint targetAttachmentPoint = this.Mover.GetTargetAttachmentPoint();
		StructureManager structureCellManager = instance.GetStructureCellManager(targetAttachmentPoint.Position);
		if (structureCellManager != null)
		{
			BuildLimitCost buildLimitConfig = constructionAttachment.GetBuildLimitConfig();
			EStructureCostType type = buildLimitConfig.Type;
			float usedFraction = structureCellManager.GetBuildLimitCost(buildLimitConfig.Type) / ConstructionManager.StructureCostLimits[type];
			// Between 0.75 and 1 only warns; for example, 0.8 of the limit still deploys, while
			// 1.0 or more refuses.
			if (usedFraction > 0.75 && usedFraction < 1.0)
			{
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Approaching Build Limit", base.networkView.owner);
			}
			else if (usedFraction >= 1.0)
			{
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Build Limit Reached", base.networkView.owner);
				return false;
			}
		}
		// The mover and the validation cache are reset first so ValidatePosition judges the
		// current target, not a result cached from earlier ghost updates.
		this.Mover.InvalidateServer();
		base.ClearValidationCache();
		if (!this.ValidatePosition())
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Invalid Placement Location", base.networkView.owner);
			return false;
		}
		if (!this.HasBuildAuthority())
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/No Build Permission", base.networkView.owner);
			return false;
		}
		PlacementProperties currentPlacementProperties = this.GetCurrentPlacementProperties();
		Inventory inventory = base.OwnerPlayer.gameObject.GetComponent<Inventory>();
		// Creative mode skips both the resource check and consumption.
		if (currentPlacementProperties.UseResourceCost && !Singleton<GameManager>.Instance.ServerConfig.CreativeMode)
		{
			if (!inventory.HasItem(currentPlacementProperties.ResourceCostItem, currentPlacementProperties.ResourceCostCount))
			{
				Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient Resources", base.networkView.owner);
				return false;
			}
			// Consumption comes after every refusal point, so a refused deploy never costs items.
			InventoryUtilities.ConsumeItem(inventory, currentPlacementProperties.ResourceCostItem, currentPlacementProperties.ResourceCostCount);
		}
		newObject = this.DeployWithStructure();
		base.RPC("RPCOnDeploy", uLink.RPCMode.All, new object[0]);
		// Marks the owner's PlayerConstructionManager dirty after each successful deploy.
		RefTrackedBehavior<EntityReferenceCache>.GetByTransform(base.OwnerPlayer).PlayerConstructionManager.SetDirty();
		this.PostDeploy(newObject);
		return true;
	}
	
	/// <summary>
	/// Dynamic structures are network-instantiated and returned. Any other attachment becomes a
	/// passive object in the cell's server structure manager, which is created if missing, and null
	/// is returned.
	/// </summary>
	protected virtual GameObject DeployWithStructure()
	{
		IConstructionAttachment constructionAttachment = this.CurrentAttachments[this.CurrentFocusedType];
		if (constructionAttachment is DynamicStructure)
		{
			return this.AttachDynamicObject(constructionAttachment.GetGameObject().GetComponent<NetworkInstantiateConfig>());
		}
		AttachmentPoint targetAttachmentPoint = this.Mover.GetTargetAttachmentPoint();
		StructureManagerServer structureManagerServer = Singleton<ConstructionManager>.Instance.GetOrCreateStructureCellManager(targetAttachmentPoint.Position) as StructureManagerServer;
		structureManagerServer.AttachPassiveObjectServer(this.CurrentAttachments[this.CurrentFocusedType].GetIdentifier(), targetAttachmentPoint.Position, targetAttachmentPoint.Rotation, this.CurrentFocusedType, this.Mover.GetCurrentLocalAttachmentIndex());
		// A target at the world origin is what the movers leave when no usable hit was found, so
		// it is logged after attaching.
		if (targetAttachmentPoint.Position == Vector3.zero)
		{
			Debug.LogError("TargetAttachentPoint.Position was zeroed!");
		}
		return null;
	}
	
	private GameObject AttachDynamicObject(NetworkInstantiateConfig networkInstantiateConfig)
	{
		AttachmentPoint targetAttachmentPoint = this.Mover.GetTargetAttachmentPoint();
		Vector3 position = targetAttachmentPoint.Position;
		Quaternion rotation = targetAttachmentPoint.Rotation;
		List<AttachmentPoint> currentLocalPoints = this.GetCurrentLocalPoints();
		// With local attachment points, the chosen point's rotation is applied and its offset
		// subtracted, so that point lands on the target. For example, target (10,0,0), identity
		// rotations and a local point at (1,0,0) place the object at (9,0,0).
		if (currentLocalPoints != null && currentLocalPoints.Count > 0)
		{
			AttachmentPoint attachmentPoint = currentLocalPoints[this.Mover.GetCurrentLocalAttachmentIndex()];
			rotation *= attachmentPoint.Rotation;
			position -= rotation * attachmentPoint.Position;
		}
		GameObject deployedObject = Singleton<HNetworkManager>.Instance.NetInstantiate(networkInstantiateConfig, position, rotation, GameManager.GetSceneTime(), ushort.MaxValue);
		// Objects deployed by the server's own view get no owner identity.
		if (base.networkView.owner != uLink.NetworkPlayer.server)
		{
			DynamicStructure dynamicStructure = deployedObject.GetComponent<DynamicStructure>();
			if (dynamicStructure != null)
			{
				dynamicStructure.OwnerIdentity = Singleton<GameManager>.Instance.GetIdentity(base.networkView.owner);
			}
		}
		return deployedObject;
	}
}
