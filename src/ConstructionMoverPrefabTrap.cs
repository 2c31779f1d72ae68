/*
 * Positions the placement ghost for trap-style prefabs by raycasting from the player's eye, at
 * most once every UpdateDelay seconds. The nearest non-trigger hit on a surface that faces up
 * enough becomes the target attachment point; otherwise the target is reset. The owner moves the
 * ghost locally and sends the absolute pose to the other peers through the UpdatePositionAbsolute
 * RPC, which applies it without spring motion. On every call, outside the throttle, it may also
 * ask the ConstructionManager to show the ownership cell under the eye.
 */
using UnityEngine;

public class ConstructionMoverPrefabTrap : ConstructionPrefabMover
{
    /// <summary>
    /// Time.time after which the next cast may run. It starts at 0, so the first call casts at
    /// once.
    /// </summary>
    private float NextUpdateTime;
    public LayerMask CastLayerMask;
    public float UpdateDelay = 0.1f;
    public Vector3 GroundRaycastPosition = Vector3.up * 0.5f;
    /// <summary>
    /// Minimum y component of the hit normal. A value of 0.75 accepts surfaces tilted up to about
    /// 41 degrees from horizontal (acos 0.75).
    /// </summary>
    public float MinYVector = 0.75f;

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
    {
        var placementProperties = ConstructionPrefab.GetCurrentPlacementProperties();

        // With no focused attachment there is nothing to place, so neither the ghost nor the
        // ownership visualisation is updated.
        if (placementProperties == null)
            return;

        if (NextUpdateTime < Time.time)
        {
            int mask = (int)CastLayerMask;

            // The cast length is 4 units plus castLengthDelta. RaycastAll returns hits in no set
            // order, so the nearest hit is found by the loop below.
            RaycastHit[] hits = Physics.RaycastAll(eyePosition, direction, 4f + castLengthDelta, mask);

            RaycastHit? smallestHit = null;
            double smallestDistance = double.MaxValue;

            for (int i = 0; i < hits.Length; i++)
            {
                // Trigger colliders are skipped, so only solid surfaces can hold the trap.
                if (hits[i].collider.isTrigger) continue;
                if (hits[i].distance < smallestDistance)
                {
                    smallestHit = hits[i];
                    smallestDistance = hits[i].distance;
                }
            }

            // Example: a slope normal of (0, 0.7, 0.71) fails the 0.75 threshold and resets the
            // target, just as a miss does.
            if (smallestHit == null || smallestHit.Value.normal.y < MinYVector)
            {
                // The fresh point leaves Position at its default. ConstructionPrefab's validation
                // rejects a zero target position.
                TargetAttachmentPoint = new AttachmentPoint() {Rotation = Quaternion.identity};
            }
            else
            {
                TargetAttachmentPoint.Position = smallestHit.Value.point;
                // The rotation is fixed to world forward and up, so the trap ignores both the
                // slope and the view direction.
                TargetAttachmentPoint.Rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
            }

            Vector3 deltaPosition = TargetAttachmentPoint.Position - LastPlacementPosition;
            // A target within about 0.45 units (the square root of 0.2) of LastPlacementPosition
            // is zeroed while VisibleTimeout is still in the future. Validation then treats the
            // target as no position.
            if (deltaPosition.sqrMagnitude < 0.2f && VisibleTimeout > Time.time)
            {
                TargetAttachmentPoint.Rotation = Quaternion.identity;
                TargetAttachmentPoint.Position = Vector3.zero;
            }

            MoveToAttachmentPoint(TargetAttachmentPoint.Position, TargetAttachmentPoint.Rotation, placementProperties.UseSpring);
            // Other peers receive the final absolute pose and apply it through
            // UpdatePositionAbsolute.
            RPC("UpdatePositionAbsolute", uLink.RPCMode.Others, TargetAttachmentPoint.Position, TargetAttachmentPoint.Rotation);

            NextUpdateTime = Time.time + UpdateDelay;
        }

        // Computed on every call, not only when the throttled cast runs.
        int playerCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
        if (placementProperties.VisualizeOwnershipCell)
        {
            Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(playerCell, eyePosition.y);
        }
    }

    [uLink.RPC]
    public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation)
    {
        TargetAttachmentPoint.Position = position;
        TargetAttachmentPoint.Rotation = rotation;

        // Remote copies always move without the spring, whatever the placement properties say.
        MoveToAttachmentPoint(position, rotation, false);
    }
}
