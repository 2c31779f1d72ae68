/*
 * Rejects a placement when an active object tagged Drill has a collider within ExclusionDistance
 * of this object; inactive drills are ignored.
 */
using UnityEngine;

public class ConstructionPrefabDrillValidator : ConstructionPrefabValidatorBase
{
	private Collider[] _colliders;

	public float ExclusionDistance = 10f;

	public ConstructionPrefabDrillValidator()
	{
	}

	public void Awake()
	{
		// Awake must run before IsValid; overlaps beyond these 50 slots are not returned.
		_colliders = new Collider[50];
	}

	public override bool IsValid()
	{
		return CheckProximity();
	}

	private bool CheckProximity()
	{
		int hitCount = Physics.OverlapSphereNonAlloc(transform.position, ExclusionDistance, _colliders, 65536);
		for (int i = 0; i < hitCount; i++)
		{
			if (_colliders[i] == null)
			{
				break;
			}
			if (_colliders[i].gameObject.tag == "Drill")
			{
				if (!_colliders[i].gameObject.activeInHierarchy)
				{
					continue;
				}
				return false;
			}
		}
		return true;
	}
}
