/*
 * Holds the owner transform and the focused attachment type that subclasses read in IsValid;
 * callers set both before validating, and AddAttachment and ResetInternal are empty hooks.
 */
using UnityEngine;

public abstract class ConstructionPrefabValidatorBase : HurtMonoBehavior, IConstructionPrefabValidator
{
	protected Transform OwnerTransform;

	protected ushort CurrentFocusedType;

	protected ConstructionPrefabValidatorBase()
	{
	}

	public abstract bool IsValid();

	public void SetOwner(Transform ownerPlayer)
	{
		OwnerTransform = ownerPlayer;
	}

	public virtual void AddAttachment(IConstructionAttachment attachment)
	{
	}

	public virtual void SetFocusedAttachmentType(ushort type)
	{
		CurrentFocusedType = type;
	}

	public virtual void ResetInternal()
	{
	}
}
