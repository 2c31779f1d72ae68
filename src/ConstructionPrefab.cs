/*
 * Base behaviour for a networked construction ghost. It holds the attachments for the current
 * identifier, keyed by attachment type, with one of them focused. Positioning is left to an
 * IConstructionPrefabMover, and extra checks to IConstructionPrefabValidator components found on
 * the same GameObject in Awake. SetAttachmentIdentifier resets the mover, the validators and
 * proximity scanning, then loads the identifier's attachments; each attachment it adds becomes the
 * focused one. ValidatePosition combines complexity limits, the mover's target, the validators,
 * the ownership-cell distance and duplicate removal points. LateUpdate clears its cache flag every
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;

public abstract class ConstructionPrefab : HurtMonoBehavior
{
    /// <summary>
    /// Identifier whose attachments are loaded. The default value means none are loaded.
    /// </summary>
    [NonSerialized] public ConstructionAttachmentIdentifier CurrentIdentifier;
    /// <summary>
    /// Key into CurrentAttachments for the attachment being placed. SetCurrentFocusedType only sets
    /// it to a key that is present.
    /// </summary>
    [NonSerialized] public ushort CurrentFocusedType;

    /// <summary>
    /// Attachments for CurrentIdentifier, keyed by each one's local attachment type. Awake creates
    /// the dictionary, so it is null before then.
    /// </summary>
    public Dictionary<ushort, IConstructionAttachment> CurrentAttachments;
    
    protected PlayerIdentity OwnerPlayerIdentity;

    protected Transform OwnerPlayer;
    public IConstructionPrefabMover Mover;

    /// <summary>
    /// Set true on network instantiation. ValidateInternal applies the neutral-placement distance
    /// check through NeutralPlacementOverride only while this is false.
    /// </summary>
    public bool AllowInNeutral;

    private List<IConstructionPrefabValidator> _validators;
    
    /// <summary>
    /// Cache flag and value for ValidateInternal's result. ClearValidationCache, called every
    /// LateUpdate, and ResetInternal both set the flag to false.
    /// </summary>
    private bool _hasCache;
    private bool _validPositionCache;

    [CanBeNull]
    public virtual PlacementProperties GetCurrentPlacementProperties()
    {
        // Returns null when the focused type has no attachment, for example after ResetInternal
        // has cleared the dictionary.
        if (!CurrentAttachments.TryGetValue(CurrentFocusedType, out var attachment))
            return null;

        return attachment.GetConstructionAttachmentProperties().PlacementProperties;
    }

    protected virtual void OnNetInstantiate()
    {
        CurrentIdentifier = default(ConstructionAttachmentIdentifier);

        // Looks up the identity of the network owner, not of the local player.
        OwnerPlayerIdentity = Singleton<GameManager>.Instance.GetIdentity(networkView.owner);

        AllowInNeutral = true;

        GameObject entity = GameManagerUtilities.GetPlayerEntity(networkView.owner);
        // When the owner has no player entity, the server schedules network destruction 0.1
        // seconds later through Invoke. Clients leave OwnerPlayer unset.
        if (entity != null)
        {
            OwnerPlayer = entity.transform;
        }
        else
        {
            if (uLink.Network.isServer)
                Invoke(nameof(LateDestroy), 0.1f);
        }
    }

    private void LateDestroy()
    {
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    public virtual List<AttachmentPoint> GetCurrentLocalPoints()
    {
        // Null before Awake has created the dictionary.
        if (CurrentAttachments == null) return null;

        if (!CurrentAttachments.TryGetValue(CurrentFocusedType, out var attachment))
        {
            return null;
        }
        return attachment.GetLocalAttachmentPoints();
    }

    /// <summary>
    /// Same lookup as GetCurrentLocalPoints, but for an explicit type instead of the focused one.
    /// </summary>
    public virtual List<AttachmentPoint> GetOverridenAttachmentPoints(ushort type)
    {
        if (CurrentAttachments == null) return null;

        if (!CurrentAttachments.TryGetValue(type, out var attachment))
        {
            return null;
        }
        return attachment.GetLocalAttachmentPoints();
    }

    public virtual void Awake()
    {
        // The validators and the mover are gathered once from this GameObject, so components added
        // later are not seen.
        _validators = new List<IConstructionPrefabValidator>
        (
            gameObject.GetComponentsByInterface<IConstructionPrefabValidator>()
        );

        Mover = gameObject.GetComponentByInterface<IConstructionPrefabMover>();
        CurrentAttachments = new Dictionary<ushort, IConstructionAttachment>();
    }

    protected void ClearValidationCache()
    {
        _hasCache = false;
    }

    protected virtual bool ValidatePosition()
    {
        // Returns the stored value only while _hasCache is true; otherwise ValidateInternal runs
        // again.
        if (!_hasCache)
            _validPositionCache = ValidateInternal();

        return _validPositionCache;
    }

    private bool ValidateInternal()
    {
        // A ghost at the world origin counts as having no position and fails at once.
        if (transform.position == Vector3.zero)
            return false;

        // The indexer requires the focused type to be present and throws KeyNotFoundException
        // otherwise.
        var attachment = CurrentAttachments[CurrentFocusedType];

        var placementProperties = attachment.GetConstructionAttachmentProperties().PlacementProperties;
        // The complexity limit is checked against the structure manager of the cell the ghost
        // stands in, for this attachment's build-limit type.
        if (!placementProperties.IgnoreComplexityLimit)
        {
            StructureManager structureManager = Singleton<ConstructionManager>.Instance.GetStructureCellManager(transform.position);
            if (structureManager)
            {
                // there should always be a configured complexity limit config if one is present.
                // if there are problems encountered here for any reason, the structure manager should be at the cell boundary.
                if (structureManager.IsTooComplex(attachment.GetBuildLimitConfig().Type))
                    return false; 
            }
        }

        var mat = Mover.GetTargetAttachmentPoint();

        // A zeroed mover target, as movers set when no surface is found, fails validation.
        if (mat.Position == Vector3.zero)
            return false;

        // Each validator receives the owner transform before it is asked. The first failing
        // validator ends the check.
        for (int i = 0; i < _validators.Count; i++)
        {
            var validator = _validators[i];
            validator.SetOwner(OwnerPlayer);

            if (!_validators[i].IsValid())
                return false;
        }

        var targetPoint = Mover.GetTargetAttachmentPoint();
        // Ownership is judged at the mover's target point, not at the ghost's transform.
        int ownerCell = ConstructionUtilities.GetOwnershipCell(targetPoint.Position);

        Vector2 cellCenter = ConstructionUtilities.GetOwnershipCellCenter(ownerCell);

        // TryGetValue leaves ownershipStakeC null when no stake exists for the cell.
        Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ownerCell, out OwnershipStakeServer ownershipStakeC);
        //no owner and not a function that overridese, this block
        if (ownershipStakeC == null)
        {
            // We only want to override the placement cell when we aren't building a cell boundary. Otherwise, you'll be limited to
            // placing them inside the radius of your own cell boundary.
            if (placementProperties.NoCellBoundary ||
                placementProperties.NeutralPlacementOverride && !AllowInNeutral)
            {
                // The allowed offset is 20 − 5 = 15 units on each horizontal axis from the cell
                // centre, compared as plain absolute offsets rather than squared distances.
                // Example: with the centre at (0, 0), a target at x = 16 is rejected.
                float buildingPlacementFudgeFactor = 5f;

                float allowedDistanceSqr = 20f - buildingPlacementFudgeFactor;

                // The cell centre is a Vector2 whose y component holds world z.
                if (Math.Abs(cellCenter.x - mat.Position.x) > allowedDistanceSqr) return false;
                if (Math.Abs(cellCenter.y - mat.Position.z) > allowedDistanceSqr) return false;
            }
        }

        return !HasDuplicateRemovalPoint();
    }

    /// <summary>
    /// Turns the attachment's local removal point into world space using this ghost's position and
    /// rotation, then snaps it to a construction cell. Returns true when the ConstructionManager
    /// already holds a RemovalPoint-type attachment point in that cell, and draws a small red debug
    /// cube there.
    /// </summary>
    protected virtual bool HasDuplicateRemovalPoint()
    {
        var attachment = CurrentAttachments[CurrentFocusedType];

        if (attachment != null)
        {
            var removalPoint = attachment.GetRemovalPoint();

            // An attachment without a removal point can never clash.
            if (removalPoint == null) return false;
            Vector3 worldPoint = transform.position + transform.rotation * removalPoint.Value.Position;

            var targetCell = ConstructionUtilities.GetCell(worldPoint);

            if (Singleton<ConstructionManager>.Instance.AttachmentPoints[AttachmentPointTypeManager.Get("RemovalPoint")].ContainsKey(targetCell))
            {
                DebugHelper.DrawCube(ConstructionUtilities.GetVectorFromCell(targetCell), Vector3.one * 0.125f, Quaternion.identity, Color.red, 1f);
                return true;
            }
        }

        return false;
    }

    public virtual void SetCurrentFocusedType(ushort type)
    {
        // Types with no loaded attachment are ignored, so the focus only ever names a key that is
        // present.
        if (CurrentAttachments == null || !CurrentAttachments.ContainsKey(type)) return;

        CurrentFocusedType = type;

        if (!CurrentAttachments.ContainsKey(type))
        {
            Debug.LogError($"CurrentAttachments didn't contain type {type}. Identifier was {CurrentIdentifier}.", this);
            return;
        }

        // Every validator is told each time the focused type changes.
        for (int i = 0; i < _validators.Count; i++)
        {
            _validators[i].SetFocusedAttachmentType(CurrentFocusedType);
        }
    }

    public virtual void SetAttachmentIdentifier(ConstructionAttachmentIdentifier identifier)
    {
        // Empty or unchanged identifiers are ignored, so passing the same identifier again neither
        // reloads nor resets anything.
        if (identifier.IsEmpty()) return;
        if (identifier.Equals(CurrentIdentifier)) return;

        CurrentIdentifier = identifier;

        // Everything tied to the previous identifier is torn down before loading: attachments,
        // proximity scans, mover state and validator state.
        CurrentAttachments.Clear();

        Singleton<AttachmentProximityManager>.Instance.DeActivateAll();

        Mover.ResetInternal();

        for (int i = 0; i < _validators.Count; i++)
        {
            _validators[i].ResetInternal();
        }

        Dictionary<ushort, IConstructionAttachment> prefabs =
            Singleton<ConstructionAttachmentManager>.Instance.GetAttachmentPrefabsFromIdentifier(CurrentIdentifier);

        // On failure the error is logged and the ghost is left with no attachments.
        if (prefabs == null)
        {
            Debug.LogError("Failed to fetch attachments for " + CurrentIdentifier, this);
            return;
        }

        // Each AddAttachment call refocuses, so the focused type ends up as the last entry
        // enumerated from the dictionary.
        foreach (var itr in prefabs)
        {
            AddAttachment(itr.Value);
        }
    }

    protected virtual void AddAttachment(IConstructionAttachment attachment)
    {
        ushort attachmentType = attachment.GetLocalAttachmentType();

        // Replaces any attachment already stored under the same local type.
        CurrentAttachments[attachmentType] = attachment;

        for (int i = 0; i < _validators.Count; i++)
        {
            _validators[i].AddAttachment(attachment);
        }

        SetCurrentFocusedType(attachment.GetLocalAttachmentType());

        // Only the owning client starts proximity scanning, and only when the just-focused
        // attachment's placement properties ask for it.
        if (uLink.Network.isClient)
        {
            if (networkView.isOwner)
            {
                var placementProperties = GetCurrentPlacementProperties();

                if (placementProperties != null && placementProperties.NeedsAttachmentScan)
                    Singleton<AttachmentProximityManager>.Instance.ActivateType(attachmentType);
            }
        }
    }

    protected virtual void ResetInternal()
    {
        Debug.Log("Reset construction prefab " + name, this);
        Singleton<AttachmentProximityManager>.Instance.DeActivateAll();
        // The Disabled type is focused before the attachments are cleared, so it only takes effect
        // if an attachment of that type is loaded.
        SetCurrentFocusedType(AttachmentPointTypeManager.Get("Disabled"));
        _hasCache = false;

        CurrentAttachments.Clear();
        CurrentIdentifier = default(ConstructionAttachmentIdentifier);
        Mover.ResetInternal();
        foreach (var validator in _validators)
        {
            validator.ResetInternal();
        }
    }
    /// <summary>
    /// Runs after every Update, so any validation value cached during a frame lasts no longer than
    /// that frame.
    /// </summary>
    public void LateUpdate()
    {
        //Clear cached values for validation.
        ClearValidationCache();
    }

    public BuildLimitCost GetBuildLimitConfiguration()
    {
        // Returns the default BuildLimitCost when no attachments are loaded.
        if (CurrentAttachments == null || CurrentAttachments.Count == 0) return default;

        // Falls back to the first dictionary entry when the focused type is missing.
        if (!CurrentAttachments.TryGetValue(CurrentFocusedType, out var attachment))
        {
            attachment = CurrentAttachments.First().Value;
        }

        // static stuff don't have a reference to the construction manager... so we have to get the instance instead of treating it as an IConstructionAttachment
        // this'll only happen for structure attachments
        if (attachment is StaticConstructionAttachment)
            attachment = Singleton<ConstructionAttachmentManager>.Instance.GetConstructionAttachmentWorkingInstance(attachment.GetGameObject());

        return attachment.GetBuildLimitConfig();
    }
}
