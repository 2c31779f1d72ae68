/*
 * Moves the placement ghost onto surfaces. It raycasts from the eye, takes the nearest solid hit
 * and orients the ghost to that hit's normal. Each result moves the ghost locally and is then sent
 * to the server, which applies it through UpdatePositionAbsolute without a spring. Recomputation
 * is throttled by _nextUpdateTime. The ownership cell visualisation runs on every call.
 */
using UnityEngine;
using uLink;

public class ConstructionPrefabMoverSurface : ConstructionPrefabMover
{
	public SurfacePrefabConfiguration DefaultConfiguration;

	/// <summary>
	/// Earliest Time.time of the next recompute; resetting it to zero in NetworkStart makes the
	/// first UpdateGhostData call recompute at once.
	/// </summary>
	private float _nextUpdateTime;

	/// <summary>
	/// Seconds between recomputes; at 0.1 the raycast and RPC run at most about ten times a second.
	/// </summary>
	public float UpdateDelay = 0.1f;

	public Vector3 GroundUp = new Vector3(-1f, 0f, 0f);


	protected void NetworkStart()
	{
		base.NetworkStart();
		this._nextUpdateTime = 0.0f;
	}
	
	public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
	{
		PlacementProperties currentPlacementProperties = this.ConstructionPrefab.GetCurrentPlacementProperties();
		if (currentPlacementProperties == null)
		{
			return;
		}
		if (this._nextUpdateTime < Time.time)
		{
			// The default mask applies unless the focused attachment carries its own
			// SurfacePrefabConfiguration; a configuration of any other type fails the cast and
			// keeps the default.
			int layerMask = this.DefaultConfiguration.Mask.value;
			SurfacePrefabConfiguration surfacePrefabConfiguration = this.ConstructionPrefab.CurrentAttachments[this.ConstructionPrefab.CurrentFocusedType].GetConstructionAttachmentProperties().Configuration as SurfacePrefabConfiguration;
			if (surfacePrefabConfiguration != null)
			{
				layerMask = surfacePrefabConfiguration.Mask.value;
			}
			// Reach is 4 units plus castLengthDelta, so a delta of 1 casts 5 units.
			RaycastHit[] hits = Physics.RaycastAll(eyePosition, direction, 4f + castLengthDelta, layerMask);
			RaycastHit? raycastHit = default(RaycastHit?);
			double closestDistance = double.MaxValue;
			// RaycastAll gives no order, so the loop keeps the smallest distance among non-trigger
			// hits.
			for (int i = 0; i < hits.Length; i++)
			{
				if (!hits[i].collider.isTrigger)
				{
					if (hits[i].distance < closestDistance)
					{
						raycastHit = new RaycastHit?(hits[i]);
						closestDistance = hits[i].distance;
					}
				}
			}
			if (!raycastHit.HasValue)
			{
				// With no hit, the target becomes a fresh point with identity rotation and the
				// default zero position.
				this.TargetAttachmentPoint = new AttachmentPoint
				{
					Rotation = Quaternion.identity
				};
			}
			else
			{
				this.TargetAttachmentPoint.Position = raycastHit.Value.point;
				// Normals with y above 0.8 count as near-flat ground: the ghost's forward follows
				// the normal and its up points horizontally back toward the eye, so it faces the
				// viewer. Steeper hits use world up instead.
				if (raycastHit.Value.normal.y > 0.8f)
				{
					Vector3 upwards = raycastHit.Value.normal;
					Vector3 forward = (eyePosition - this.TargetAttachmentPoint.Position).Flatten().normalized;
					this.TargetAttachmentPoint.Rotation = Quaternion.LookRotation(upwards, forward);
				}
				else
				{
					this.TargetAttachmentPoint.Rotation = Quaternion.LookRotation(raycastHit.Value.normal, Vector3.up);
				}
			}
			Vector3 placementOffset = this.TargetAttachmentPoint.Position - this.LastPlacementPosition;
			// A target within sqrt(0.2), about 0.45 units, of the last placement is cleared while
			// VisibleTimeout is still ahead; an offset of 0.4 gives 0.16 < 0.2 and is cleared.
			if (placementOffset.sqrMagnitude < 0.2f && this.VisibleTimeout > Time.time)
			{
				this.TargetAttachmentPoint.Rotation = Quaternion.identity;
				this.TargetAttachmentPoint.Position = Vector3.zero;
			}
			Vector3 position = this.TargetAttachmentPoint.Position;
			Quaternion rotation = this.TargetAttachmentPoint.Rotation;
			this.MoveToAttachmentPoint(position, rotation, currentPlacementProperties.UseSpring);
			// The server gets the final target, which may be the cleared one, so its Deploy checks
			// the same point the client shows.
			base.RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, new object[]
			{
				this.TargetAttachmentPoint.Position,
				this.TargetAttachmentPoint.Rotation
			});
			this._nextUpdateTime = Time.time + this.UpdateDelay;
		}
		// Runs outside the throttle, so the cell display follows the eye every call.
		int ownershipCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
		if (currentPlacementProperties.VisualizeOwnershipCell)
		{
			Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
		}
	}

	/// <summary>
	/// Server Deploy calls this before validating; this mover keeps no server state, so there is
	/// nothing to invalidate.
	/// </summary>
	public override void InvalidateServer()
	{
	}

	[uLink.RPC]
	public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation)
	{
		this.TargetAttachmentPoint.Position = position;
		this.TargetAttachmentPoint.Rotation = rotation;
		this.MoveToAttachmentPoint(position, rotation, false);
	}
}
