/*
 * Checks that the focused attachment type rests on ground by casting a ray straight down from each
 * configured local point. Each ray starts BelowGroundTolerance above its point and reaches
 * PositiveGroundCastDistance below it. A hit counts only if its layer is in ValidMask, and is then
 * sorted into ground at or below the point or ground at or above it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionPrefabGroundCastValidator : ConstructionPrefabValidatorBase
{
	public Dictionary<ushort, GroundCastValidationConfiguration> CastConfiguration;

	public ConstructionPrefabGroundCastValidator()
	{
	}

	public void Awake()
	{
		CastConfiguration = new Dictionary<ushort, GroundCastValidationConfiguration>();
	}

	public override void ResetInternal()
	{
		CastConfiguration.Clear();
	}

	public override bool IsValid()
	{
		// Throws if AddAttachment never registered the focused type.
		GroundCastValidationConfiguration groundCastValidationConfiguration = CastConfiguration[CurrentFocusedType];
		if (groundCastValidationConfiguration.Casts == null || groundCastValidationConfiguration.Casts.Count == 0)
		{
			return true;
		}
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		int hitsBelowPoint = 0;
		int hitsAbovePoint = 0;
		// A zero mask is replaced by the default and written back into the stored configuration,
		// so later calls find it set.
		if (groundCastValidationConfiguration.CollideMask == 0)
		{
			groundCastValidationConfiguration.CollideMask = GroundCastValidationConfiguration.DefaultCollideMask;
		}
		if (groundCastValidationConfiguration.ValidMask == 0)
		{
			groundCastValidationConfiguration.ValidMask = GroundCastValidationConfiguration.DefaultValidMask;
		}
		float castDistance = groundCastValidationConfiguration.PositiveGroundCastDistance + groundCastValidationConfiguration.BelowGroundTolerance;
		for (int i = 0; i < groundCastValidationConfiguration.Casts.Count; i++)
		{
			Vector3 castOffset = groundCastValidationConfiguration.Casts[i];
			Vector3 castOrigin = position + rotation * castOffset + Vector3.up * groundCastValidationConfiguration.BelowGroundTolerance;
			Debug.DrawLine(castOrigin, Vector3.down * castDistance, Color.white);
			RaycastHit hitInfo;
			// The layer test passes when setting the hit layer's bit leaves ValidMask unchanged,
			// that is, when the bit is already set.
			if (Physics.Raycast(castOrigin, Vector3.down, out hitInfo, castDistance, groundCastValidationConfiguration.CollideMask.value) && groundCastValidationConfiguration.ValidMask.value == (groundCastValidationConfiguration.ValidMask.value | (1 << hitInfo.transform.gameObject.layer)))
			{
				Debug.DrawLine(castOrigin, hitInfo.point, Color.green);
				if (hitInfo.distance >= groundCastValidationConfiguration.BelowGroundTolerance)
				{
					hitsBelowPoint++;
				}
				// A hit exactly at the tolerance adds to both counters.
				if (hitInfo.distance <= groundCastValidationConfiguration.BelowGroundTolerance)
				{
					hitsAbovePoint++;
				}
			}
		}
		// Needs at least one hit at or below the point, and a combined count at most one short of
		// the cast count: with 4 casts and a 0.2 tolerance, three hits at 0.5 plus one miss give 3
		// + 0 = 3, which meets 4 - 1.
		return hitsBelowPoint >= 1 && !(hitsBelowPoint + hitsAbovePoint < groundCastValidationConfiguration.Casts.Count - 1);
	}

	public override void AddAttachment(IConstructionAttachment attachment)
	{
		CastConfiguration.Add(attachment.GetLocalAttachmentType(), attachment.GetValidationConfiguration().GroundCastConfiguration);
	}
}
