/*
 * Client-side proxy for the removal tool. UpdateGhost passes the eye ray to the mover, which picks
 * the target and sets the visualiser's valid state itself. For that reason this class's own
 * validation always passes and its visualiser hook does nothing. The proxy also hides the
 * visibility indicator when the focused type changes and when the position is checked.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemovalConstructionItemProxy : ConstructionPrefabProxy
{
	public List<AttachmentPoint> AttachmentPoint;

	public PlacementProperties RemovalPlacementProperties;

	public RemovalConstructionItemProxy()
	{
	}

	public override List<AttachmentPoint> GetCurrentLocalPoints()
	{
		return AttachmentPoint;
	}

	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		if (networkView.isOwner)
		{
			// Only the owning client turns off attachment proximity.
			Singleton<AttachmentProximityManager>.Instance.DeActivateAll();
		}
	}

	public override void SetAttachmentIdentifier(ConstructionAttachmentIdentifier identifier)
	{
		CurrentIdentifier = identifier;
	}

	public override void SetCurrentFocusedType(ushort type)
	{
		Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
	}

	public override void UpdateGhost(Vector3 eyePosition, Vector3 direction, float castDelta)
	{
		Mover.UpdateGhostData(eyePosition, direction, castDelta);
		SetPrefabVisualiserValid(ValidatePosition());
	}

	protected override bool HasDuplicateRemovalPoint()
	{
		return false;
	}

	public override PlacementProperties GetCurrentPlacementProperties()
	{
		return RemovalPlacementProperties;
	}

	protected override bool ValidatePosition()
	{
		Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
		return true;
	}

	protected override void SetPrefabVisualiserValid(bool valid)
	{
	}
}
