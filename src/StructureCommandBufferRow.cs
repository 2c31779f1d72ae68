/*
 * One buffered structure command, attaching, removing or updating at a cell, with prefab, rotation
 * key, attachment index, type, identifier and properties.
 */
using System;
using UnityEngine;

public struct StructureCommandBufferRow
{
	public StaticConstructionAttachment Prefab;

	public long Cell;

	public sbyte RotationKey;

	public byte LocalAttachmentIndex;

	public StructureCommandBufferRow.ECommandType CommandType;

	public AttachmentProperties Properties;

	public ushort Type;

	public ConstructionAttachmentIdentifier Identifier;

	public enum ECommandType
	{
		Attachment,
		Removal,
		Update
	}
}
