using UnityEngine;

// Token: 0x02000521 RID: 1313
public interface IStructureComponent
{
	// Token: 0x06001F41 RID: 8001
	void RemoveAttachment(AttachmentData attachmentData);

	// Token: 0x06001F42 RID: 8002
	void AttachAttachment(AttachmentData attachmentData, StaticConstructionAttachment constructionAttachment);

	// Token: 0x06001F43 RID: 8003
	void InvalidateStructureProperties(AttachmentData dirtyAttachmentData);

	// Token: 0x06001F44 RID: 8004
	void SetBatchMode(bool isBatchMode);

	// Token: 0x06001F45 RID: 8005
	uint GetRenderCost();
}
