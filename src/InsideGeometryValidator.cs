/*
 * Rejects a placement when this object's position plus the unrotated Offset lies inside rock.
 */
using UnityEngine;

[SDKScript]
public class InsideGeometryValidator : ConstructionPrefabValidatorBase
{
	public Vector3 Offset;

	public InsideGeometryValidator()
	{
	}

	public override bool IsValid()
	{
		return !PhysicsHelpers.IsInRock(transform.position + Offset, false);
	}
}
