/*
 * Client-side construction prefab that drives the ghost and its visualiser and pre-checks a
 * deploy. UpdateGhost asks the Mover for a new target, then shows the ValidatePosition result
 * through the visualiser found in Awake. Changing the focused type or identifier updates the
 * visualiser mesh and the complexity window's cost type. Deploy repeats the server's limit,
 * position, authority and resource checks. It sends no alerts and consumes nothing.
 */
using System;
using UnityEngine;
using uLink;

public class ConstructionPrefabProxy : ConstructionPrefab
{
	protected long LastCell;
	
	protected sbyte LastRotationKey;
	
	protected int LastOwnerCell;

	private IConstructionPrefabVisualiser _prefabVisualiser;

	
	public override void Awake()
	{
		base.Awake();
		// The visualiser is searched for among children, so it may be null; OnNetInstantiate and
		// SetPrefabVisualiserValid check for that.
		this._prefabVisualiser = base.gameObject.GetComponentByInterfaceInChildren<IConstructionPrefabVisualiser>();
	}
	
	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		if (this._prefabVisualiser != null)
		{
			// A freshly instantiated ghost starts shown as invalid until the first UpdateGhost
			// validates it.
			this._prefabVisualiser.SetValid(false);
		}
	}
	
	protected override void ResetInternal()
	{
		this._prefabVisualiser.ResetInternal();
		base.ResetInternal();
	}

	public override void SetCurrentFocusedType(ushort type)
	{
		base.SetCurrentFocusedType(type);
		IConstructionAttachment prefab;
		// Only a type with a current attachment updates the mesh, cost display and indicator;
		// otherwise just the base state changes.
		if (this.CurrentAttachments.TryGetValue(type, out prefab))
		{
			this._prefabVisualiser.SetAttachment(prefab.GetConstructionAttachmentProperties().PrefabVisualisation);
			WindowManager.GetWindow<ConstructionBrowserComplexityDisplay>(false).SetCostType(prefab.GetBuildLimitConfig().Type);
			Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
		}
	}

	public override void SetAttachmentIdentifier(ConstructionAttachmentIdentifier identifier)
	{
		// Empty or unchanged identifiers return early, so repeated calls with the same identifier
		// skip the base reset and the UI updates.
		if (identifier.IsEmpty() || identifier.Equals(this.CurrentIdentifier))
		{
			return;
		}
		base.SetAttachmentIdentifier(identifier);
		IConstructionAttachment prefab;
		if (this.CurrentAttachments.TryGetValue(this.CurrentFocusedType, out prefab))
		{
			WindowManager.GetWindow<ConstructionBrowserComplexityDisplay>(false).SetCostType(prefab.GetBuildLimitConfig().Type);
			Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
		}
	}

	protected override bool ValidatePosition()
	{
		Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
		return base.ValidatePosition();
	}

	protected DynamicStructure GetDynamicStructureManager(string prefabName)
	{
		DynamicStructure dynamicStructure;
		// Prefabs are cached by name in the shared ConstructionManager cache; the first call loads
		// from Resources and adds the entry, and later calls for the same name reuse it.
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
	/// Checks run in this order and each one can end the deploy: focused attachment present, build
	/// limit, position, authority, resources. Unlike the server there is no creative-mode bypass of
	/// the resource check.
	/// </summary>
	public bool Deploy()
	{
		if (!this.CurrentAttachments.ContainsKey(this.CurrentFocusedType))
		{
			return false;
		}
		IConstructionAttachment constructionAttachment = this.CurrentAttachments[this.CurrentFocusedType];
		StructureManager structureCellManager = Singleton<ConstructionManager>.Instance.GetStructureCellManager(this.Mover.GetTargetAttachmentPoint().Position);
		// With no structure manager at the target, the limit check is skipped.
		if (structureCellManager != null)
		{
			BuildLimitCost buildLimitConfig = constructionAttachment.GetBuildLimitConfig();
			EStructureCostType type = buildLimitConfig.Type;
			// Fraction of the cost type's limit in use; 450 of 500 gives 0.9 and proceeds, while
			// 500 of 500 gives 1.0 and fails.
			float usedFraction = structureCellManager.GetBuildLimitCost(buildLimitConfig.Type) / ConstructionManager.StructureCostLimits[type];
			if (usedFraction >= 1.0)
			{
				return false;
			}
		}
		if (!this.ValidatePosition())
		{
			return false;
		}
		if (!this.HasBuildAuthority())
		{
			return false;
		}
		PlacementProperties currentPlacementProperties = this.GetCurrentPlacementProperties();
		Inventory inventory = base.OwnerPlayer.gameObject.GetComponent<Inventory>();
		// Passes when no resource cost is configured, or when the inventory holds the required
		// count.
		return !currentPlacementProperties.UseResourceCost || inventory.HasItem(currentPlacementProperties.ResourceCostItem, currentPlacementProperties.ResourceCostCount);
	}

    /// <summary>
    /// Mirrors the server rule in simpler form: no properties is false, and no authority
    /// requirement is true. An unclaimed cell is true when unclaimed-land placement is allowed
    /// together with AllowInNeutral, or when NeutralPlacementOverride is set. A claimed cell defers
    /// to the stake with rank requirements always enforced.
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
            return (currentPlacementProperties.AllowOnUnclaimedLand && this.AllowInNeutral) || currentPlacementProperties.NeutralPlacementOverride;
        }
        PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(base.networkView.owner);
        return ownershipStakeServer.IsBuildAuthorized(identity, false);
    }
	
	
	public virtual void UpdateGhost(Vector3 eyePosition, Vector3 direction, float castDelta)
	{
		if (!this.CurrentAttachments.ContainsKey(this.CurrentFocusedType))
		{
			return;
		}
		// Validity is recomputed every call even when the mover's throttle skipped its update, so
		// the colour can change between target moves.
		this.Mover.UpdateGhostData(eyePosition, direction, castDelta);
		this.SetPrefabVisualiserValid(this.ValidatePosition());
	}
	
	[uLink.RPC]
	public void RPCOnDeploy()
	{
		// The server invokes this on all peers after a deploy; the sound plays at the proxy's own
		// position.
		ImpulseSoundConfig onSuccessPlacedSound = GameManagerUtilities.PlayerComponent<PlayerConstructionManager>().OnSuccessPlacedSound;
		Singleton<AudioManager>.Instance.Play(onSuccessPlacedSound, base.transform.position, true, null, -1f);
	}
	
	[uLink.RPC]
	public void ResetProxy(string prefabKey)
	{
	}

	protected virtual void SetPrefabVisualiserValid(bool valid)
	{
		// The Equals(null) test also catches a visualiser whose Unity object is destroyed while
		// the reference is still set.
		if (this._prefabVisualiser != null && !this._prefabVisualiser.Equals(null))
		{
			this._prefabVisualiser.SetValid(valid);
		}
	}
}
