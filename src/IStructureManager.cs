/*
 * Structure manager that removes attachments by anchor position or by cell, optionally creating a
 * refund item, and attaches passive objects.
 */
using UnityEngine;

[SDKScript]
public interface IStructureManager
{
	ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem);

	ItemObject RemoveAttachmentServer(long cell, bool createRefundItem);

	void AttachPassiveObjectServer(ConstructionAttachmentIdentifier identifier, Vector3 position, Quaternion rotation, ushort type, int localAttachmentIndex);

	GameObject GetGameObject();
}
