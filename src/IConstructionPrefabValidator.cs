/*
 * Validates a construction placement using an owner, the attachments added to it and a focused
 * attachment type.
 */
using UnityEngine;

[SDKScript]
public interface IConstructionPrefabValidator
{
	bool IsValid();
	void SetOwner( Transform ownerPlayer );
	void AddAttachment( IConstructionAttachment attachment );
	void ResetInternal();
	void SetFocusedAttachmentType( ushort type );
}
