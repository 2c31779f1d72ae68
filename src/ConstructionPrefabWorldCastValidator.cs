/*
 * Validates the focused attachment type with a list of rays, each cast from a local point along a
 * local direction turned by this object's transform. A ray that misses fails the placement only
 * when Required is set. A ray that hits fails it when the hit layer is not in ValidMask, whether
 * or not the ray is required. The first failing ray ends the check.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionPrefabWorldCastValidator : ConstructionPrefabValidatorBase
{
	public Dictionary<ushort, WorldRaycastRestrictionCollection> CastConfiguration;

	public ConstructionPrefabWorldCastValidator()
	{
	}

	public void Awake()
	{
		CastConfiguration = new Dictionary<ushort, WorldRaycastRestrictionCollection>();
	}

	public override void ResetInternal()
	{
		CastConfiguration.Clear();
	}

	public override bool IsValid()
	{
		// Throws if the focused type was never added.
		WorldRaycastRestrictionCollection worldRaycastRestrictionCollection = CastConfiguration[CurrentFocusedType];
		if (worldRaycastRestrictionCollection.WorldRaycastRestrictions == null || worldRaycastRestrictionCollection.WorldRaycastRestrictions.Count == 0)
		{
			// An empty or missing list accepts the placement.
			return true;
		}
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		for (int i = 0; i < worldRaycastRestrictionCollection.WorldRaycastRestrictions.Count; i++)
		{
			WorldRaycastRestriction worldRaycastRestriction = worldRaycastRestrictionCollection.WorldRaycastRestrictions[i];
			Vector3 castOrigin = position + rotation * worldRaycastRestriction.LocalPosition;
			Vector3 castDirection = rotation * worldRaycastRestriction.Direction;
			RaycastHit hitInfo;
			if (!Physics.Raycast(castOrigin, castDirection, out hitInfo, worldRaycastRestriction.Length, (int)worldRaycastRestriction.CollisionMask))
			{
				if (!worldRaycastRestriction.Required)
				{
					continue;
				}
				Debug.DrawLine(castOrigin, castOrigin + castDirection, Color.red, 10f);
				return false;
			}
			// True when setting the hit layer's bit would change ValidMask, that is, when the
			// layer is not allowed.
			if ((int)worldRaycastRestriction.ValidMask != ((int)worldRaycastRestriction.ValidMask | (1 << hitInfo.transform.gameObject.layer)))
			{
				Debug.DrawLine(castOrigin, hitInfo.point, Color.red, 10f);
				return false;
			}
		}
		return true;
	}

	public override void AddAttachment(IConstructionAttachment attachment)
	{
		CastConfiguration.Add(attachment.GetLocalAttachmentType(), attachment.GetValidationConfiguration().WorldRaycastRestrictions);
	}
}
