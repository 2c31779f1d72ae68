/*
 * Client-side ghost for the removal tool. UpdateGhostData casts from the eye, finds the removal
 * point of the structure under the aim, moves this object there and drives the visualiser. It then
 * sends the current point to the server through the UpdatePositionAbsolute RPC, whose handler
 * stores that point for GetTargetAttachmentPoint. ResetInternal clears the point and parks the
 * object at the origin.
 */
using UnityEngine;

public class RemovalConstructionItemMover : HurtMonoBehavior, IConstructionPrefabMover
{
	private AttachmentPoint _removalPoint;

	private IConstructionPrefabVisualiser _visualiser;

	public float ScaleOverride = -0.02f;

	public RemovalConstructionItemMover()
	{
	}

	public void Awake()
	{
		_visualiser = gameObject.GetComponentByInterface<IConstructionPrefabVisualiser>();
		// Equals(null) also catches a destroyed Unity component behind the interface reference,
		// which a plain null check misses.
		if (_visualiser != null && !_visualiser.Equals(null))
		{
			_visualiser.ResetInternal();
		}
	}

	public void MoveToAttachmentPoint(Vector3 position, Quaternion rotation, bool useSpring)
	{
		transform.position = position;
		transform.rotation = rotation;
	}

	public void UpdateGhostData(Vector3 eyePosition, Vector3 direction, float castLengthDelta)
	{
		RaycastHit hitInfo;
		DynamicStructureProxy dynamicStructureProxy;
		// The ray reaches 5 units on a fixed mask; a miss clears the target.
		if (!Physics.Raycast(eyePosition, direction, out hitInfo, 5f, 4259840))
		{
			ResetInternal();
		}
		else if (hitInfo.collider.gameObject.layer == 22)
		{
			AttachmentData attachment = StructureManager.GetAttachment(new HitInfo(hitInfo));
			if (attachment != null)
			{
				long removalPointFromAttachmentData = ConstructionUtilities.GetRemovalPointFromAttachmentData(attachment, false);
				Vector3 vectorFromCell = ConstructionUtilities.GetVectorFromCell(removalPointFromAttachmentData);
				int ownershipCell = ConstructionUtilities.GetOwnershipCell(vectorFromCell);
				StructureManagerProxy structureManagerProxy = Singleton<ConstructionManager>.Instance.GetStructureCellManager(vectorFromCell) as StructureManagerProxy;
				// If the cell's manager is not a StructureManagerProxy, the target counts as
				// authorised.
				bool isAuthorised = true;
				if (structureManagerProxy != null)
				{
					isAuthorised = structureManagerProxy.IsAuthorised(ownershipCell);
				}
				if (isAuthorised)
				{
					// Only the position is stored here; the rotation sent to the server is
					// whatever _removalPoint already held.
					_removalPoint.Position = vectorFromCell;
					MoveToAttachmentPoint(_removalPoint.Position, attachment.ObjectRotation, false);
					if (_visualiser != null && !_visualiser.Equals(null))
					{
						InvalidateVisualisation(attachment);
					}
					Debug.DrawLine(eyePosition, hitInfo.point, Color.green);
					DebugHelper.DrawCube(_removalPoint.Position, Vector3.one * 0.125f, Quaternion.identity, Color.green, 0f);
				}
				else
				{
					ResetInternal();
				}
			}
			else
			{
				ResetInternal();
				Debug.DrawLine(eyePosition, hitInfo.point, Color.red);
			}
		}
		else if ((bool)(dynamicStructureProxy = hitInfo.collider.GetComponentInParent<DynamicStructureProxy>()))
		{
			long removalCell = dynamicStructureProxy.GetRemovalCell();
			Vector3 removalPosition = ConstructionUtilities.GetVectorFromCell(removalCell);
			_removalPoint.Position = removalPosition;
			MoveToAttachmentPoint(removalPosition, dynamicStructureProxy.transform.rotation, false);
			if (_visualiser != null && !_visualiser.Equals(null))
			{
				_visualiser.ResetInternal();
				// The removal offset passed here is the world-space difference from the proxy's
				// position.
				InvalidateVisualisation(dynamicStructureProxy.Visualisation, removalPosition - dynamicStructureProxy.transform.position, dynamicStructureProxy.transform.rotation, dynamicStructureProxy.GetDeployTime());
			}
		}
		else
		{
			ResetInternal();
		}
		// The point is sent on every call, including after a reset, when it carries the cleared
		// point.
		RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, _removalPoint.Position, _removalPoint.Rotation);
		Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ConstructionUtilities.GetOwnershipCell(eyePosition), eyePosition.y);
	}

	private void InvalidateVisualisation(MeshTransform visualisation, Vector3 removalPointPos, Quaternion rot, float deployTime)
	{
		MeshTransform meshTransform = visualisation;
		// Offsetting the mesh by minus the removal point centres the drawing on this object, which
		// sits on that point: an offset of zero and a removal point at (0, 1, 0) give (0, -1, 0).
		meshTransform.Offset = meshTransform.Offset - removalPointPos;
		_visualiser.SetOffsetScaleOverride(ScaleOverride);
		_visualiser.SetAttachment(meshTransform);
		// Shown as valid only inside the placement grace period: with a 30-second period, a
		// structure deployed at Time.time 100 stays valid until 130, and a deploy time of 0 is
		// never valid.
		_visualiser.SetValid(deployTime > 0f && Time.time - deployTime < ConstructionManager.StructurePlacementGracePeriod);
	}

	private void InvalidateVisualisation(AttachmentData attachmentData)
	{
		MeshTransform meshTransform = attachmentData.Prefab.GetConstructionAttachmentProperties().PrefabVisualisation;
		Vector3 position = attachmentData.Prefab.GetRemovalPoint().Value.Position;
		meshTransform.Offset = meshTransform.Offset - position;
		_visualiser.SetOffsetScaleOverride(ScaleOverride);
		_visualiser.SetAttachment(meshTransform);
		_visualiser.SetValid(attachmentData.Properties.DeployTime > 0f && Time.time - attachmentData.Properties.DeployTime < ConstructionManager.StructurePlacementGracePeriod);
	}

	public AttachmentPoint GetTargetAttachmentPoint()
	{
		return _removalPoint;
	}

	public void ResetInternal()
	{
		_removalPoint = default(AttachmentPoint);
		MoveToAttachmentPoint(Vector3.zero, Quaternion.identity, false);
		if (_visualiser != null && !_visualiser.Equals(null))
		{
			_visualiser.ResetInternal();
		}
	}

	public byte GetCurrentLocalAttachmentIndex()
	{
		// Index methods return 0 and the stepping methods do nothing, since there is one target
		// point.
		return 0;
	}

	public byte GetAttachmentIndex()
	{
		return 0;
	}

	public void IncrementLocalAttachmentPoint()
	{
	}

	public void SetAttachmentIndex(byte localAttachmentIndex)
	{
	}

	[uLink.RPC]
	public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation)
	{
		_removalPoint.Position = position;
		_removalPoint.Rotation = rotation;
		MoveToAttachmentPoint(position, rotation, false);
	}

	public void InvalidateServer()
	{
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
