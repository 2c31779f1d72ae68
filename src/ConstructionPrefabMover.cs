/*
 * Positions a construction ghost as the player aims and keeps the server's copy in step. Each
 * UpdateGhostData call picks a target: an attachment point hit on another construction, a
 * quantized seed position, or, after a second with no focus, the origin. It then aligns the ghost
 * with MoveToAttachmentPoint and sends UpdatePositionServer only when the cell, rotation key,
 * rotation count, focused type or attachment index changed. AttachmentIndex encodes both a local
 * attachment point and a rotation choice: dividing it by the rotation count selects the point, and
 * the index plus one, modulo the count, selects the rotation. Awake must run before NetworkStart
 * or any update, because it creates the key list and spring and caches the ConstructionPrefab.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Random = UnityEngine.Random;

public class ConstructionPrefabMover : HurtMonoBehavior, IConstructionPrefabMover
{
    #region 'Public Fields'

    public ConstructionPrefabAnchorpointVisualiser AnchorpointVisualiser;

    #endregion

    #region 'Protected Fields'

    protected ConstructionPrefab ConstructionPrefab;
    /// <summary>
    /// Absolute time, compared with Time.time; while it is still in the future, a target within the
    /// fudge radius of LastPlacementPosition is reset to the origin.
    /// </summary>
    protected float VisibleTimeout;
    /// <summary>
    /// Cell and rotation key last sent or received; UpdateGhostData compares against them to decide
    /// whether an RPC is needed.
    /// </summary>
    protected long LastCell;
    protected sbyte LastRotationKey;
    protected SpringVector3 PositionSpring;
    public bool UseSpring;

    protected Vector3 LastPlacementPosition;
    
    /// <summary>
    /// Time.time of the last successful attachment-point raycast; the origin fallback waits one
    /// second past it, so a brief miss keeps the previous target.
    /// </summary>
    private float _focusedAttachmentPointTime;

    /// <summary>
    /// Number of rotation keys at the focused attachment point; zero when none, which the index
    /// arithmetic raises to one through Math.Max.
    /// </summary>
    public int TargetAttachmentRotationCount;
    /// <summary>
    /// Attachment index last sent; kept as int and compared with the byte from GetAttachmentIndex.
    /// </summary>
    protected int LastAttachmentIndex;
    protected byte AttachmentIndex;

    #endregion

    #region 'Protected Properties'

    /// <summary>
    /// World position and rotation that the ghost's selected local attachment point is aligned to;
    /// sent to the server as a cell and rotation key.
    /// </summary>
    protected AttachmentPoint TargetAttachmentPoint;
    /// <summary>
    /// Rotation keys allowed at the focused attachment point, also handed to the anchor-point
    /// visualiser; left empty when no attachment point is hit.
    /// </summary>
    protected List<sbyte> TargetAttachmentPointRotationKeys;

    #endregion

    #region 'Public Virtual Methods'

    public void Awake()
    {
        TargetAttachmentPointRotationKeys = new List<sbyte>();
        // Created here because NetworkStart only writes the spring's values and needs the object
        // to exist.
        PositionSpring = new SpringVector3(Vector3.zero) {Mass = 1f, Damping = 50f, Stiffness = 1000f};
        ConstructionPrefab = GetComponent<ConstructionPrefab>();
    }

    protected void NetworkStart()
    {
        // Snap the spring to the origin with no pending motion and start from a default target.
        PositionSpring.CurrentValue = Vector3.zero;
        PositionSpring.TargetValue = Vector3.zero;
        TargetAttachmentPoint = new AttachmentPoint();
    }

    public void Update()
    {
        if (UseSpring)
        {
            // A gap above 10 units (squared 100) is jumped rather than sprung; moving from (0,0,0)
            // to (12,0,0) gives 144, so the ghost teleports.
            if ((PositionSpring.CurrentValue - PositionSpring.TargetValue).sqrMagnitude > 100f)
            {
                PositionSpring.CurrentValue = PositionSpring.TargetValue;
                PositionSpring.Velocity = Vector3.zero;
            }

            // Position is driven here only while UseSpring is set; otherwise MoveToAttachmentPoint
            // writes it directly.
            PositionSpring.Update(Time.deltaTime);

            transform.position = PositionSpring.CurrentValue;
        }
    }

    public void MoveToAttachmentPoint(Vector3 position, Quaternion rotation, bool useSpring)
    {
        UseSpring = useSpring;
        // The ghost is placed so that its selected local attachment point lands on the given world
        // point with the given world rotation.
        List<AttachmentPoint> attachmentPoints = ConstructionPrefab.GetCurrentLocalPoints();

        var currentLocalAttachmentIndex = GetCurrentLocalAttachmentIndex();
        var currentLocalAttachment = attachmentPoints[currentLocalAttachmentIndex];
        // With identity rotations, a local point at (0,1,0) and a target of (5,0,5) put the
        // ghost's pivot at (5,-1,5).
        var finalRotation = rotation*currentLocalAttachment.Rotation;
        var finalPosition = position - finalRotation*currentLocalAttachment.Position;
        // Rotation is applied at once; only position can be smoothed.
        transform.rotation = finalRotation;

        if (useSpring)
        {
            PositionSpring.TargetValue = finalPosition;
        }
        else
        {
            transform.position = finalPosition;
        }
    }

    /// <summary>
    /// Force informs the server about the structure's desired placement.
    /// </summary>
    public virtual void InvalidateServer()
    {
        // Calls UpdatePositionServer locally, not by RPC, with the target reduced to a cell and
        // key exactly as UpdateGhostData does.
        var cell = ConstructionUtilities.GetCell(TargetAttachmentPoint.Position);
        var rotationKey = ConstructionUtilities.GetRotationKey(TargetAttachmentPoint.Rotation);
        var type = ConstructionPrefab.CurrentFocusedType;
        var attachmentRotationCount = TargetAttachmentRotationCount;

        UpdatePositionServer(cell, rotationKey, type, attachmentRotationCount);
    }

    [uLink.RPC]
    public void UpdatePositionServer(long cell, sbyte rotationKey, ushort type, int rotationCount)
    {
        // Storing the received values as the last sent ones keeps change detection on this side
        // matched to this placement.
        TargetAttachmentRotationCount = rotationCount;
        LastCell = cell;
        LastRotationKey = rotationKey;

        // Position and rotation are rebuilt from the cell and key, not sent as raw vectors.
        Vector3 position = ConstructionUtilities.GetVectorFromCell(cell);
        Quaternion rotation = ConstructionUtilities.GetQuaternionFromKey(rotationKey);

        TargetAttachmentPoint.Position = position;
        TargetAttachmentPoint.Rotation = rotation;
        ConstructionPrefab.SetCurrentFocusedType(type);

        // No spring: the receiver snaps straight to the placement.
        MoveToAttachmentPoint(position, rotation, false);
    }

    public virtual void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
    {
        // Without placement properties nothing updates, not even the ownership-cell display.
        PlacementProperties currentPlacementProperties = ConstructionPrefab.GetCurrentPlacementProperties();
        if (currentPlacementProperties == null) return;

        // Cleared before the raycast so the seed and fallback branches report zero rotations; the
        // old count is kept to detect a change.
        var lastRotationCount = TargetAttachmentRotationCount;
        TargetAttachmentRotationCount = 0;
        TargetAttachmentPointRotationKeys.Clear();
        var currentFocusedType = ConstructionPrefab.CurrentFocusedType;

        // check for attachment points on other constructions
        AttachmentPoint ap;
        RotationKeyAttachmentMapping rm;
        ushort ft;
        
        if (Singleton<AttachmentProximityManager>.Instance.RaycastAttachmentPoints(
            eyePosition, direction, castLengthDelta, out ap, out rm, out ft))
        {
            TargetAttachmentPoint = ap;
            TargetAttachmentPointRotationKeys.Clear();
            rm.CopyToList(TargetAttachmentPointRotationKeys);
            TargetAttachmentRotationCount = TargetAttachmentPointRotationKeys.Count;

            // Index 5 with 4 rotations gives (5+1)%4 = 2, so key list entry 2 sets the rotation.
            int currentRotationIndex = GetCurrentRotationIndex();
            TargetAttachmentPoint.Rotation = ConstructionUtilities.GetQuaternionFromKey(
                TargetAttachmentPointRotationKeys[currentRotationIndex]);
            _focusedAttachmentPointTime = Time.time;
            ConstructionPrefab.SetCurrentFocusedType(ft);
        }
        else if (currentPlacementProperties.IsSeedItem)
        {
            // generate default rotation based on player look direction
            Quaternion playerLookRotation = Quaternion.LookRotation(direction);
            // Only the yaw of the look direction is kept; it is quantized and turned to face back
            // toward the player, so seeds stay upright and grid-aligned.
            Vector3 playerEuler = playerLookRotation.eulerAngles;
            Quaternion playerLookYawRotation = Quaternion.AngleAxis(playerEuler.y, Vector3.up);
            Quaternion plantDefaultRotation =
                Quaternion.LookRotation(ConstructionUtilities.QuantizeRotation(playerLookYawRotation)*Vector3.back);

            // get snap offset position
            Vector3 snapPosition = eyePosition + direction*(currentPlacementProperties.HoldDistance + castLengthDelta);
            // The grid applies to the point SnapOffset behind the target, and the final position
            // keeps that offset from the grid.
            Vector3 snapOffset = plantDefaultRotation*currentPlacementProperties.SnapOffset;
            snapPosition -= snapOffset;
            snapPosition = ConstructionUtilities.QuantizeSeedPosition(snapPosition);
            snapPosition += snapOffset;

            // Switch to the SeedItemHandle type only when the prefab defines points for it.
            if (ConstructionPrefab.GetOverridenAttachmentPoints(
                AttachmentPointTypeManager.Get("SeedItemHandle")) != null)
            {
                ConstructionPrefab.SetCurrentFocusedType(
                    AttachmentPointTypeManager.Get("SeedItemHandle"));
            }

            TargetAttachmentPoint.Position = snapPosition;
            TargetAttachmentPoint.Rotation = plantDefaultRotation;
        }
        // if the player isn't pointing somewhere valid, just default to the identity quaternion
        else if (Time.time - _focusedAttachmentPointTime > 1f)
        {
            // Reached only after more than a second without an attachment-point hit; before that
            // the previous target stays.
            TargetAttachmentPoint.Rotation = Quaternion.identity;
            TargetAttachmentPoint.Position = Vector3.zero;
        }

        // Check magnitude of the last position to our target position and see if it's within the fudge radius because
        // that means we don't need to update the construction on the server.
        var fudgeRadiusVector = TargetAttachmentPoint.Position - LastPlacementPosition;
        // Squared 0.2 is a radius of about 0.45 units.
        if (fudgeRadiusVector.sqrMagnitude < 0.2f && VisibleTimeout > Time.time)
        {
            TargetAttachmentPoint.Rotation = Quaternion.identity;
            TargetAttachmentPoint.Position = Vector3.zero;
        }

        // Copy out the current position and rotation
        var targetPosition = TargetAttachmentPoint.Position;
        var targetRotation = TargetAttachmentPoint.Rotation;

        MoveToAttachmentPoint(targetPosition, targetRotation, currentPlacementProperties.UseSpring);

        // Calculate cell and rotation based on position and rotation
        var cell = ConstructionUtilities.GetCell(targetPosition);
        var rotationKey = ConstructionUtilities.GetRotationKey(targetRotation);

        // if the target attachment point configuration has changed, update the server
        if (cell != LastCell
            || rotationKey != LastRotationKey
            || lastRotationCount != TargetAttachmentRotationCount
            || currentFocusedType != ConstructionPrefab.CurrentFocusedType
            || LastAttachmentIndex != GetAttachmentIndex())
        {
            // Updating every tracked value together means the same change is sent once; changing
            // only the attachment index also triggers a send.
            LastAttachmentIndex = GetAttachmentIndex();
            LastCell = cell;
            LastRotationKey = rotationKey;
            // Sent to the server only; the spring flag is not included, so the server places the
            // ghost without smoothing.
            RPC("UpdatePositionServer", uLink.RPCMode.Server, cell, rotationKey,
                ConstructionPrefab.CurrentFocusedType, TargetAttachmentRotationCount);
        }

        // The visualiser highlights the arrow matching rotationKey among the attachment's keys and
        // hides everything when there is one key or none.
        Singleton<ConstructionPrefabAnchorpointVisualiser>.Instance.SetData(targetPosition, rotationKey, TargetAttachmentPointRotationKeys);

        // Computed on every call but drawn only when the placement properties ask for it.
        int ownershipCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
        if (currentPlacementProperties.VisualizeOwnershipCell)
        {
            Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
        }
    }

    public AttachmentPoint GetTargetAttachmentPoint()
    {
        return TargetAttachmentPoint;
    }

    #endregion

    #region 'Public Methods'

    public void ResetInternal()
    {
        LastCell = 0;
        LastPlacementPosition = Vector3.zero;
        // Clears change-detection state; -1 marks that no rotation key has been recorded.
        LastRotationKey = -1;
        transform.position = Vector3.zero;
        TargetAttachmentPoint = new AttachmentPoint();
    }

    public byte GetCurrentLocalAttachmentIndex()
    {
        // Returns 0 when there is no prefab or no local point list.
        if (ConstructionPrefab == null)
            return 0;

        List<AttachmentPoint> localPoints = ConstructionPrefab.GetCurrentLocalPoints();

        if (localPoints == null || localPoints.Count == 0)
        {
            return 0;
        }

        var localPointsCount = (byte) localPoints.Count;

        // Index 5 with 4 rotations gives point 1; a result past the end is clamped to the last
        // point.
        var globalIndex = (byte) (AttachmentIndex/Math.Max(1, TargetAttachmentRotationCount));

        if (globalIndex >= localPointsCount)
        {
            return (byte) (localPointsCount - 1);
        }
        return globalIndex;
    }

    public byte GetAttachmentIndex()
    {
        return AttachmentIndex;
    }

    protected int GetCurrentRotationIndex()
    {
        // With no rotations the divisor is 1, so the result is always 0.
        return (AttachmentIndex + 1)%Math.Max(1, TargetAttachmentRotationCount);
    }

    public virtual void SetAttachmentIndex(byte index)
    {
        AttachmentIndex = index;
    }

    public void IncrementLocalAttachmentPoint()
    {
        var next = (byte) (AttachmentIndex + 1);
        // Wraps after points times rotations, so 3 points with 4 rotations cycle through 0 to 11;
        // the byte cast already turns 255+1 into 0.
        if (next >= ConstructionPrefab.GetCurrentLocalPoints().Count*Math.Max(1, TargetAttachmentRotationCount))
        {
            next = 0;
        }
        SetAttachmentIndex(next);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    #endregion
}
