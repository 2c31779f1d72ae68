using UnityEngine;

// Token: 0x02000523 RID: 1315
[SDKScript]
public interface IStructureManager
{
	// Token: 0x06001F48 RID: 8008
	ItemObject RemoveAttachmentServer(Vector3 anchorPosition, bool createRefundItem);

	// Token: 0x06001F49 RID: 8009
	ItemObject RemoveAttachmentServer(long cell, bool createRefundItem);

	// Token: 0x06001F4A RID: 8010
	void AttachPassiveObjectServer(ConstructionAttachmentIdentifier identifier, Vector3 position, Quaternion rotation, ushort type, int localAttachmentIndex);

	// Token: 0x06001F4B RID: 8011
	GameObject GetGameObject();
}
