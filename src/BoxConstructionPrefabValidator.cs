/*
 * Rejects a placement when any no-build box of the focused attachment type overlaps a collider on
 * its layer mask, with each box posed by this object's transform. AddAttachment fills a map from
 * local attachment type to its volume set. The base class's SetFocusedAttachmentType picks the
 * key, IsValid tests only that key's boxes and stops at the first overlap, and ResetInternal
 * empties the map.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(Full = true)]
public class BoxConstructionPrefabValidator : ConstructionPrefabValidatorBase
{
	private Dictionary<ushort, BuildVolumeConfiguration> _constructionVolumes;

	public static int DefaultDynamicLayerMask = (int)LayerMaskManager.ConstructionDynamic;
	public static int DefaultPassiveLayerMask = (int)LayerMaskManager.ConstructionPassive;
	public static int DefaultDecorativePassiveLayerMask = (int)LayerMaskManager.ConstructionDecorativePassive;

	public BoxConstructionPrefabValidator()
	{
	}

	private void Awake()
	{
		if (_constructionVolumes == null)
		{
			_constructionVolumes = new Dictionary<ushort, BuildVolumeConfiguration>();
		}
	}

	public override bool IsValid()
	{
		// A validator that has no map yet, before Awake and before any AddAttachment, accepts
		// every placement.
		if (_constructionVolumes == null)
		{
			return true;
		}
		BuildVolumeConfiguration next;
		if (_constructionVolumes.TryGetValue(CurrentFocusedType, out next))
		{
			for (int i = 0; i < next.NoBuildVolumes.Count; i++)
			{
				ConstructionVolume item = next.NoBuildVolumes[i];
				Quaternion orientation = transform.rotation * item.Rotation;
				// Only the object's rotation moves the box centre, while both rotations turn the
				// box itself; extents are half sizes, as Physics.CheckBox expects.
				Vector3 position = transform.position + transform.rotation * item.Bounds.center;
				Vector3 extents = item.Bounds.extents;
				LayerMask defaultBuildableAreaLayerMask = next.LayerMask;
				if (item.OverrideMask)
				{
					defaultBuildableAreaLayerMask = item.Mask;
				}
				if (Physics.CheckBox(position, extents, orientation, defaultBuildableAreaLayerMask))
				{
					DebugHelper.DrawCube(position, extents, orientation, Color.red, 1f);
					return false;
				}
				DebugHelper.DrawCube(position, extents, orientation, Color.green, 1f);
			}
			return true;
		}
		// A focused type that was never registered is logged and rejected.
		Debug.LogError((object)("Validator didn't contain key " + CurrentFocusedType));
		return false;
	}

	public override void AddAttachment(IConstructionAttachment attachment)
	{
		if (_constructionVolumes == null)
		{
			_constructionVolumes = new Dictionary<ushort, BuildVolumeConfiguration>();
		}
		// Dictionary.Add throws if the same local attachment type is added twice before
		// ResetInternal.
		_constructionVolumes.Add(attachment.GetLocalAttachmentType(), attachment.GetValidationConfiguration().BuildVolumeConfiguration);
	}

	public override void ResetInternal()
	{
		_constructionVolumes.Clear();
	}
}
