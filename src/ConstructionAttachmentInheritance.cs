/*
 * Serializable settings naming an inherited attachment object plus four flags: attachment points,
 * local points, validation and volume scale.
 */
using System;
using UnityEngine;

[Serializable]
public struct ConstructionAttachmentInheritance
{
	public ConstructionAttachmentBase InheritedObject;

	public bool AttachmentPoints;

	public bool LocalPoints;

	public bool Validation;

	public bool VolumeScale;
}
