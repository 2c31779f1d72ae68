/*
 * Moves the placement ghost onto walls. It keeps the throttled raycast flow of the surface mover
 * but uses a fixed CastLayerMask. It also rejects hits that face too far upward or land on objects
 * tagged "MovingObject". Each result moves the ghost locally and is then sent to the server's
 * UpdatePositionAbsolute.
 */
using UnityEngine;
using uLink;

public class ConstructionPrefabMoverWall : ConstructionPrefabMover
{
	private float NextUpdateTime;

	public LayerMask CastLayerMask;

	public float UpdateDelay = 0.1f;

	public Vector3 GroundRaycastPosition = Vector3.up * 0.5f;

	/// <summary>
	/// Largest allowed normal y; a floor with normal y 1 is rejected, while a vertical wall with y
	/// 0 is accepted.
	/// </summary>
	public float MaxYVector = 0.75f;

	public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
	{
		PlacementProperties currentPlacementProperties = this.ConstructionPrefab.GetCurrentPlacementProperties();
		if (currentPlacementProperties == null)
		{
			return;
		}
		if (this.NextUpdateTime < Time.time)
		{
			int layerMask = (int)this.CastLayerMask;
			RaycastHit[] hits = Physics.RaycastAll(eyePosition, direction, 4f + castLengthDelta, layerMask);
			RaycastHit? raycastHit = default(RaycastHit?);
			double closestDistance = double.MaxValue;
			int i;
			for (i = 0; i < hits.Length; i++)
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
			// Any rejected case, including no hit, resets the target to zero position with
			// identity rotation.
			if (!raycastHit.HasValue || raycastHit.Value.normal.y > this.MaxYVector || raycastHit.Value.transform.gameObject.tag == "MovingObject")
			{
				this.TargetAttachmentPoint = new AttachmentPoint
				{
					Rotation = Quaternion.identity
				};
			}
			else
			{
				this.TargetAttachmentPoint.Position = raycastHit.Value.point;
				// Forward points into the wall (the reversed normal) with world up, so the ghost's
				// back lies flat against the surface.
				this.TargetAttachmentPoint.Rotation = Quaternion.LookRotation(-raycastHit.Value.normal, Vector3.up);
			}
			Vector3 placementOffset = this.TargetAttachmentPoint.Position - this.LastPlacementPosition;
			// Same rule as the surface mover: a spot within about 0.45 units of the last placement
			// is cleared while VisibleTimeout is ahead.
			if (placementOffset.sqrMagnitude < 0.2f && this.VisibleTimeout > Time.time)
			{
				this.TargetAttachmentPoint.Rotation = Quaternion.identity;
				this.TargetAttachmentPoint.Position = Vector3.zero;
			}
			Vector3 position = this.TargetAttachmentPoint.Position;
			Quaternion rotation = this.TargetAttachmentPoint.Rotation;
			this.MoveToAttachmentPoint(position, rotation, currentPlacementProperties.UseSpring);
			base.RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, new object[]
			{
				this.TargetAttachmentPoint.Position,
				this.TargetAttachmentPoint.Rotation
			});
			this.NextUpdateTime = Time.time + this.UpdateDelay;
		}
		// Cell visualisation is updated every call, even between throttled recomputes.
		int ownershipCell = ConstructionUtilities.GetOwnershipCell(eyePosition);
		if (currentPlacementProperties.VisualizeOwnershipCell)
		{
			Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
		}
	}

	[uLink.RPC]
	public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation)
	{
		this.TargetAttachmentPoint.Position = position;
		this.TargetAttachmentPoint.Rotation = rotation;
		this.MoveToAttachmentPoint(position, rotation, false);
	}
}
