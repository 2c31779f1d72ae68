/*
 * Accepts placement only over the masked layer within reach, with the offset point outside rock.
 */
using UnityEngine;

public class OwnershipStakeValidator : ConstructionPrefabValidatorBase
{
	public override bool IsValid()
	{
		return Physics.Raycast(base.transform.position + Vector3.up, Vector3.down, 5f, 2097152) && !PhysicsHelpers.IsInRock(base.transform.position + this.Offset, false);
	}

	public Vector3 Offset;
}
