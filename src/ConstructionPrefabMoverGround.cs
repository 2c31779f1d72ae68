/*
 * Places a ground-bound ghost by casting the aim ray against construction-prefab layers and
 * snapping to the nearest non-trigger hit whose normal lies within MaxAngleVariance degrees of
 * ExpectedNormal. An accepted hit gives a quantized position and a quantized, yaw-only heading; a
 * miss or a surface that is too steep resets the target to the origin with identity rotation. The
 * rest follows the base mover: the fudge-radius reset, MoveToAttachmentPoint, an RPC only on
 * change, then the visualiser and ownership-cell display. The visualiser receives the rotation
 * keys of the prefab's own local points, with the ghost's current rotation highlighted.
 */
using System.Collections.Generic;

using UnityEngine;

public class ConstructionPrefabMoverGround : ConstructionPrefabMover
{
    #region 'Public Fields'

    /// <summary>
    /// Surface normal that accepted hits must be close to, compared by angle.
    /// </summary>
    public Vector3 ExpectedNormal;

    /// <summary>
    /// Exclusive limit in degrees; with ExpectedNormal up and 30, a 20° slope is used and a 40°
    /// slope is rejected.
    /// </summary>
    public float MaxAngleVariance;

    #endregion

    #region 'Private Fields'

    /// <summary>
    /// Reused buffer of the local points' rotation keys, cleared and refilled on each call for the
    /// visualiser.
    /// </summary>
    private readonly List<sbyte> _currentLocalRotations = new List<sbyte>();

    #endregion

    #region 'Public Methods'

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
    {
        PlacementProperties currentPlacementProperties = ConstructionPrefab.GetCurrentPlacementProperties();
        if (currentPlacementProperties == null) return;

        _currentLocalRotations.Clear();
        // Unlike the base method, this override never resets or changes the rotation count.
        int lastRotationCount = TargetAttachmentRotationCount;
        ushort currentFocusedType = ConstructionPrefab.CurrentFocusedType;

        Quaternion lookRotation = Quaternion.LookRotation(direction);
        Vector3 eulerAngles = lookRotation.eulerAngles;
        Quaternion yawRotation = Quaternion.AngleAxis(eulerAngles.y, Vector3.up);
        // Yaw-only quantized heading that faces back along the look direction, as in the base seed
        // branch.
        Quaternion heading = Quaternion.LookRotation(ConstructionUtilities.QuantizeRotation(yawRotation)*Vector3.back);

        int layerMask = LayerMaskManager.ConstructionPrefabMask;
        float castLength = 5f;

        // seed items require slightly a larger raycast length since they sometimes grow
        if (currentPlacementProperties.IsSeedItem)
        {
            // For seeds, HoldDistance replaces the 5-unit default; castLengthDelta is added in
            // both cases.
            castLength = currentPlacementProperties.HoldDistance;
        }

        // Debug drawing only: green for the castLengthDelta lead-in, blue from there out to
        // castLength.
        Debug.DrawLine(eyePosition + direction*castLengthDelta, eyePosition + direction*castLength, Color.blue);
        Debug.DrawLine(eyePosition, eyePosition + direction*castLengthDelta, Color.green);

        var raycastHits = Physics.RaycastAll(
            eyePosition,
            direction,
            castLength + castLengthDelta,
            layerMask);

        // use the closest hit's non-trigger
        RaycastHit? nearestHit = null;
        // RaycastAll returns hits in no guaranteed order, so the nearest non-trigger hit is found
        // by hand.
        double length = double.MaxValue;
        for (int i = 0; i < raycastHits.Length; i++)
        {
            if (raycastHits[i].collider.isTrigger) continue;
            if (raycastHits[i].distance < length)
            {
                nearestHit = raycastHits[i];
                length = raycastHits[i].distance;
            }
        }

        // no hit, fall back on expected state
        if (!nearestHit.HasValue)
        {
            // A miss gives a fresh target with identity rotation.
            TargetAttachmentPoint = new AttachmentPoint();
            TargetAttachmentPoint.Rotation = Quaternion.identity;
        }
        else
        {
            RaycastHit hit = nearestHit.Value;
            if (Vector3.Angle(hit.normal, ExpectedNormal) < MaxAngleVariance)
            {
                // The position is quantized; the rotation ignores the surface normal and uses the
                // look heading.
                TargetAttachmentPoint.Position = ConstructionUtilities.QuantizePosition(hit.point);
                TargetAttachmentPoint.Rotation = heading;
            }
            else
            {
                TargetAttachmentPoint = new AttachmentPoint();
                TargetAttachmentPoint.Rotation = Quaternion.identity;
            }
        }

        // Check magnitude of the last position to our target position and see if it's within the fudge radius because
        // that means we don't need to update the construction on the server.
        var fudgeRadiusVector = TargetAttachmentPoint.Position - LastPlacementPosition;
        // Same fudge-radius reset as the base mover: about 0.45 units while VisibleTimeout is
        // ahead.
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
        // Read once so the comparison and the stored value agree.
        byte attachmentIndex = GetAttachmentIndex();

        // if the target attachment point configuration has changed, update the server
        if (cell != LastCell || rotationKey != LastRotationKey || TargetAttachmentRotationCount != lastRotationCount ||
            currentFocusedType != ConstructionPrefab.CurrentFocusedType || LastAttachmentIndex != attachmentIndex)
        {
            LastCell = cell;
            LastRotationKey = rotationKey;
            LastAttachmentIndex = attachmentIndex;

            RPC("UpdatePositionServer", uLink.RPCMode.Server, cell, rotationKey,
                ConstructionPrefab.CurrentFocusedType, TargetAttachmentRotationCount);
        }

        // Each local point contributes its rotation key; duplicate keys just re-enable the same
        // arrow.
        List<AttachmentPoint> localPoints = ConstructionPrefab.GetCurrentLocalPoints();

        for (int i = 0; i < localPoints.Count; i++)
        {
            AttachmentPoint ap = localPoints[i];

            sbyte pointRotationKey = ConstructionUtilities.GetRotationKey(ap.Rotation);
            _currentLocalRotations.Add(pointRotationKey);
        }

        // The highlighted key comes from the ghost's actual rotation, not from the target
        // rotation.
        sbyte transformRotationKey = ConstructionUtilities.GetRotationKey(transform.rotation);
        Singleton<ConstructionPrefabAnchorpointVisualiser>.Instance.SetData(targetPosition, transformRotationKey, _currentLocalRotations);

        int ownershipCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
        if (currentPlacementProperties.VisualizeOwnershipCell)
        {
            Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
        }
    }

    #endregion
}
