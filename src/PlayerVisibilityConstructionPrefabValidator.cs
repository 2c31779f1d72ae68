/*
 * Checks that the owner's camera pivot can see points on the focused attachment by casting a ray
 * from the pivot toward each point; a hit on Mask means that point is blocked. With Any unset
 * every point must be clear, and with Any set one clear point is enough. On clients a visibility
 * indicator marks a blocked point and is hidden when the check passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[SDKScript]
public class RaycastValidationConfiguration
{
	/// <summary>
	/// Local points, turned and moved by the validated object's transform.
	/// </summary>
	public List<Vector3> Positions;

	public LayerMask Mask;

	public bool Any;
}

public class PlayerVisibilityConstructionPrefabValidator : ConstructionPrefabValidatorBase
{
	private Dictionary<ushort, RaycastValidationConfiguration> _validationProperties;

	public PlayerVisibilityConstructionPrefabValidator()
	{
	}

	public void Awake()
	{
		_validationProperties = new Dictionary<ushort, RaycastValidationConfiguration>();
	}

	public override void ResetInternal()
	{
		_validationProperties.Clear();
	}

	public override bool IsValid()
	{
		RaycastValidationConfiguration raycastValidationConfiguration = _validationProperties[CurrentFocusedType];
		if (raycastValidationConfiguration.Positions == null)
		{
			Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
			return true;
		}
		// The owner transform comes from SetOwner on the base class.
		EntityReferenceCache ownerRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(OwnerTransform);
		if (ownerRefCache == null)
		{
			Debug.LogError("Failed to get pivot on object " + OwnerTransform.name, OwnerTransform);
			return false;
		}
		Vector3 camPivotWorldSpace = ownerRefCache.PlayerCamera.SimData.CamPivotWorldSpace;
		DebugHelper.DrawCube(camPivotWorldSpace, Vector3.one * 0.15f, Quaternion.identity, Color.blue, 5f);
		LayerMask mask = raycastValidationConfiguration.Mask;
		bool isClient = uLink.Network.isClient;
		bool anyVisible = false;
		for (int i = 0; i < raycastValidationConfiguration.Positions.Count; i++)
		{
			Vector3 worldPoint = transform.position + transform.rotation * raycastValidationConfiguration.Positions[i];
			// Rays stop at 10 units, so a point 25 units away only needs its first 10 units to be
			// clear.
			Vector3 toPoint = Vector3.ClampMagnitude(worldPoint - camPivotWorldSpace, 10f);
			float magnitude = toPoint.magnitude;
			Vector3 direction = toPoint.normalized;
			RaycastHit hitInfo;
			if (Physics.Raycast(camPivotWorldSpace, direction, out hitInfo, magnitude, mask.value))
			{
				Debug.DrawLine(camPivotWorldSpace, hitInfo.point, Color.red, 1f);
				if (isClient)
				{
					Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(true);
					Singleton<ConstructionVisibilityIndicator>.Instance.SetTarget(worldPoint);
				}
				if (!raycastValidationConfiguration.Any)
				{
					// When every point is required, the first blocked point fails at once and
					// leaves the indicator on that point.
					return false;
				}
			}
			else
			{
				anyVisible = true;
			}
		}
		if (isClient)
		{
			if ((raycastValidationConfiguration.Any && anyVisible) || !raycastValidationConfiguration.Any)
			{
				Singleton<ConstructionVisibilityIndicator>.Instance.SetEnabled(false);
			}
		}
		// An empty position list fails with Any set, because no point was found clear, and passes
		// otherwise.
		if (raycastValidationConfiguration.Any)
		{
			return anyVisible;
		}
		return true;
	}

	public override void AddAttachment(IConstructionAttachment attachment)
	{
		_validationProperties.Add(attachment.GetLocalAttachmentType(), attachment.GetValidationConfiguration().RaycastValidation);
	}
}
