/*
 * Moves a plant ghost at most once every UpdateDelay seconds. It casts up to 4 units plus
 * castLengthDelta against a single layer and places the ghost at the nearest non-trigger hit with
 * a fixed rotation. Each update sends the raw position and rotation through UpdatePositionAbsolute
 * instead of a cell and key, with no change detection and no anchor-point visualiser. The
 * ownership-cell display still runs on every call.
 */
using UnityEngine;

public class ConstructionPrefabMoverPlant : ConstructionPrefabMover
{
    #region 'Public Fields'

    /// <summary>
    /// Seconds between casts and server updates; 0.1 allows about ten per second.
    /// </summary>
    public float UpdateDelay = 0.1f;

    #endregion

    #region 'Private Fields'

    /// <summary>
    /// Time.time after which the next update may run; starts at 0, so the first call updates.
    /// </summary>
    private float NextUpdateTime;

    #endregion

    #region 'Public Methods'

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
    {
        PlacementProperties currentPlacementProperties = ConstructionPrefab.GetCurrentPlacementProperties();
        if (currentPlacementProperties == null) return;

        if (NextUpdateTime < Time.time)
        {
            // Mask with only bit 21 set.
            var layerMask = 1 << 21;

            var raycastHits = Physics.RaycastAll(
                eyePosition,
                direction,
                4f + castLengthDelta,
                layerMask);

            // use the closest hit's non-trigger
            RaycastHit? nearestHit = null;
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
                TargetAttachmentPoint = new AttachmentPoint { Rotation = Quaternion.identity};
            }
            else
            {
                TargetAttachmentPoint.Position = nearestHit.Value.point;
                // LookRotation(forward, up) is the identity, so plants ignore both the look
                // direction and the surface normal.
                TargetAttachmentPoint.Rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
            }

            // Check magnitude of the last position to our target position and see if it's within the fudge radius because
            // that means we don't need to update the construction on the server.
            var fudgeRadiusVector = TargetAttachmentPoint.Position - LastPlacementPosition;
            if (fudgeRadiusVector.sqrMagnitude < 0.2f && VisibleTimeout > Time.time)
            {
                TargetAttachmentPoint.Rotation = Quaternion.identity;
                TargetAttachmentPoint.Position = Vector3.zero;
            }

            // Copy out the current position and rotation
            var targetPosition = TargetAttachmentPoint.Position;
            var targetRotation = TargetAttachmentPoint.Rotation;

            MoveToAttachmentPoint(targetPosition, targetRotation, currentPlacementProperties.UseSpring);

            // Sent on every throttled update, whether or not anything changed.
            RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, TargetAttachmentPoint.Position,
                TargetAttachmentPoint.Rotation);

            NextUpdateTime = Time.time + UpdateDelay;
        }

        int ownershipCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
        if (currentPlacementProperties.VisualizeOwnershipCell)
        {
            Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
        }
    }

    #endregion

    #region 'Protected Methods'

    [uLink.RPC]
    public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation)
    {
        // Receiver applies the absolute target directly, without the spring.
        TargetAttachmentPoint.Position = position;
        TargetAttachmentPoint.Rotation = rotation;

        MoveToAttachmentPoint(position, rotation, false);
    }

    #endregion
}
