/*
 * Structure component that attaches and removes attachments, invalidates properties, toggles batch
 * mode and reports render cost.
 */
using UnityEngine;

public interface IStructureComponent
{
	void RemoveAttachment(AttachmentData attachmentData);

	void AttachAttachment(AttachmentData attachmentData, StaticConstructionAttachment constructionAttachment);

	void InvalidateStructureProperties(AttachmentData dirtyAttachmentData);

	void SetBatchMode(bool isBatchMode);

	uint GetRenderCost();
}
