/*
 * Places a sign ghost in either a ground mode or a wall mode, chosen from the surface it hits. At
 * most once per UpdateDelay it casts against the TerrainConstructionsMachines mask and takes the
 * nearest non-trigger hit. An upward surface makes the sign face the eye, tipped 90° on layer 16;
 * a steeper surface orients it along the hit normal. It sends position, rotation and the ground
 * flag through UpdatePositionAbsolute, whose receiver also sets the prefab's identifier mode. On a
 * client, when the matching identifier differs from the current one, the focused player's
 * construction manager is asked to switch to it.
 */
using UnityEngine;

public class ConstructionPrefabMoverSign : ConstructionPrefabMover
{
    #region 'Public Fields'

    public float UpdateDelay = 0.1f;

    #endregion

    #region 'Private Fields'

    private float _nextUpdateTime;
    /// <summary>
    /// Persists between updates; a miss or a MovingObject hit leaves it unchanged.
    /// </summary>
    private bool _isOnGround;

    #endregion

    #region 'Protected Methods'
    
    protected void NetworkStart()
    {
        // Base resets the spring and target; a zero timer makes the next call update at once.
        base.NetworkStart();
        _nextUpdateTime = 0f;
    }

    #endregion

    #region Private Methods

    private ConstructionAttachmentIdentifier GetIdentifierWithMode(string mode)
    {
        // Copies the current identifier, changing only the mode string.
        ConstructionAttachmentIdentifier ci = ConstructionPrefab.CurrentIdentifier;

        var identifier = new ConstructionAttachmentIdentifier(ci.PrefabKey, mode, ci.SizeKey, ci.MaterialKey, ci.Priority);
        return identifier;
    }

    #endregion
    #region 'Public Methods'

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
    {
        PlacementProperties currentPlacementProperties = ConstructionPrefab.GetCurrentPlacementProperties();
        if (currentPlacementProperties == null) return;

        if (_nextUpdateTime < Time.time)
        {
            var layerMask = LayerMaskManager.TerrainConstructionsMachines;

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
            if (!nearestHit.HasValue || nearestHit.Value.transform.gameObject.CompareTag("MovingObject"))
            {
                // A miss and a hit on an object tagged MovingObject both give a default target.
                TargetAttachmentPoint = new AttachmentPoint {Rotation = Quaternion.identity};
            }
            else
            {
                TargetAttachmentPoint.Position = nearestHit.Value.point;

                // A y component above 0.8 counts as upward, a tilt under about 37° from straight
                // up.
                if (nearestHit.Value.normal.y > 0.8f)
                {
                    // Direction from the hit back toward the eye, so the sign faces the player.
                    var offset =
                        (eyePosition - TargetAttachmentPoint.Position).Flatten().normalized;
                    if (nearestHit.Value.transform.gameObject.layer != 16)
                    {
                        // Upward surface not on layer 16: ground mode, upright and facing the eye.
                        _isOnGround = true;
                        TargetAttachmentPoint.Rotation = Quaternion.LookRotation(offset, Vector3.up);
                    }
                    else
                    {
                        _isOnGround = false;
                        // On layer 16 it stays in wall mode and is tipped 90° about its local
                        // negative x axis.
                        TargetAttachmentPoint.Rotation = Quaternion.LookRotation(offset, Vector3.up)
                                                         *Quaternion.AngleAxis(90f, new Vector3(-1f, 0, 0));
                    }
                }
                else
                {
                    _isOnGround = false;
                    // Steeper surfaces use wall mode, facing along the hit normal.
                    TargetAttachmentPoint.Rotation = Quaternion.LookRotation(nearestHit.Value.normal, Vector3.up);
                }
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

            // The extra ground flag lets the receiver pick the identifier mode.
            RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, TargetAttachmentPoint.Position, TargetAttachmentPoint.Rotation, _isOnGround);

            _nextUpdateTime = Time.time + UpdateDelay;
        }

        int ownershipCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
        if (currentPlacementProperties.VisualizeOwnershipCell)
        {
            Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
        }
        // Only clients push the identifier change, and only when it differs from the current one.
        if (uLink.Network.isClient)
        {
            ConstructionAttachmentIdentifier identifier = GetIdentifierWithMode(_isOnGround ? "Ground" : "Wall");
            if (!ConstructionPrefab.CurrentIdentifier.Equals(identifier))
            {
                EntityReferenceCache cache =
                    RefTrackedBehavior<EntityReferenceCache>.GetByTransform(Singleton<GameManager>.Instance.FocusedPlayer.transform);

                cache.PlayerConstructionManager.TargetIdentifier = identifier;
            }
        }
    }

    /// <summary>
    /// Empty: signs send no cell and key update through UpdatePositionServer.
    /// </summary>
    public override void InvalidateServer()
    {

    }

    #endregion

    #region 'Private Methods'
    [uLink.RPC]
    public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation, bool isOnGround)
    {
        TargetAttachmentPoint.Position = position;
        TargetAttachmentPoint.Rotation = rotation;
        MoveToAttachmentPoint(position, rotation, false);
        // The receiver sets the identifier from the flag, so the mode matches the placement that
        // was sent.
        ConstructionPrefab.SetAttachmentIdentifier(isOnGround ? GetIdentifierWithMode("Ground") : GetIdentifierWithMode("Wall"));
    }

    #endregion
}
