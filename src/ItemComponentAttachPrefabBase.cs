/*
 * Base for item components that attach a prefab to a character bone with a position offset, a
 * rotation offset and a scale. Init and Teardown add and remove the prefab through the character's
 * attachment manager, and both do nothing on the standard server tick.
 */
using UnityEngine;

public abstract class ItemComponentAttachPrefabBase : ItemComponentBase
{
	public GameObject Prefab;
	public BoneReference TargetBone;
	public Vector3 OffsetPosition;
	public Vector3 OffsetRotation;
	public Vector3 MultiplyScale = Vector3.one;
	
	protected void Init(SessionBase session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			return;
		}

		session.Handler.RefCache.PrefabAttachmentManager.InstantiatePrefab(Prefab, TargetBone.BoneIndex, OffsetPosition, OffsetRotation, MultiplyScale);
	}

	protected void Teardown(SessionBase session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			return;
		}

		// Removal is keyed by prefab and bone index, so Prefab and TargetBone must still match the
		// values Init used.
		session.Handler.RefCache.PrefabAttachmentManager.RemovePrefab(Prefab, TargetBone.BoneIndex);
	}
}
