using System;
using UnityEngine;

// Token: 0x02000565 RID: 1381
public struct StructureCommandBufferRow
{
	// Token: 0x04001BA8 RID: 7080
	public StaticConstructionAttachment Prefab;

	// Token: 0x04001BA9 RID: 7081
	public long Cell;

	// Token: 0x04001BAA RID: 7082
	public sbyte RotationKey;

	// Token: 0x04001BAB RID: 7083
	public byte LocalAttachmentIndex;

	// Token: 0x04001BAC RID: 7084
	public StructureCommandBufferRow.ECommandType CommandType;

	// Token: 0x04001BAD RID: 7085
	public AttachmentProperties Properties;

	// Token: 0x04001BAE RID: 7086
	public ushort Type;

	// Token: 0x04001BAF RID: 7087
	public ConstructionAttachmentIdentifier Identifier;

	// Token: 0x02000566 RID: 1382
	public enum ECommandType
	{
		// Token: 0x04001BB1 RID: 7089
		Attachment,
		// Token: 0x04001BB2 RID: 7090
		Removal,
		// Token: 0x04001BB3 RID: 7091
		Update
	}
}
