/*
 * Trigger that assigns itself as the ladder of any player motor overlapping it and clears that
 * assignment on exit. Start caches world-space values and a world-to-ladder matrix, and the gizmo
 * method redraws the setup in the editor.
 */
using UnityEngine;

public class LadderCollider : HurtMonoBehavior
{
	public Vector3 Normal;
	public float PlatformHeight = 3;
	public float TargetWallOffset = 0.5f;

	[HideInInspector]
	public Matrix4x4 WorldToLadderSpaceMatrix;
	[HideInInspector]
	public float TransformedPlatformHeight;
	[HideInInspector]
	public Vector3 TransformedNormal = Vector3.forward;

	public void Start()
	{
		// Normal is given in local space; this is its world direction.
		TransformedNormal = transform.TransformVector(Normal).normalized;
		// Platform height is added in world units, unscaled.
		TransformedPlatformHeight = transform.position.y + PlatformHeight;
		// Maps a world point into local space, then rotates it so the local Normal direction
		// becomes +Z.
		WorldToLadderSpaceMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(Quaternion.LookRotation(Normal)), Vector3.one) * transform.worldToLocalMatrix;
	}

	public void OnTriggerEnter (Collider hitCollider)
	{
		// Reuses the stay logic so the ladder is assigned on the first contact frame too.
		OnTriggerStay(hitCollider);
	}

	public void OnTriggerStay (Collider hitCollider)
	{
		if (hitCollider.transform.parent == null)
		{
			return;
		}

		var playerStatManager = PlayerStatManager.GetByTransform(hitCollider.transform.parent);
		if (playerStatManager != null)
		{
			var cms = playerStatManager.GetComponent<CharacterMotorSimple>();
			cms.Ladder = this;
		}
	}

	public void OnTriggerExit (Collider hitCollider)
	{
		if (hitCollider.transform.parent == null)
		{
			return;
		}

		var playerStatManager = PlayerStatManager.GetByTransform(hitCollider.transform.parent);
		if (playerStatManager != null)
		{
			var cms = playerStatManager.GetComponent<CharacterMotorSimple>();
			// Clears the motor's ladder only if it is still this one, so leaving an overlapping
			// ladder keeps a newer assignment.
			if (cms.Ladder == this)
			{
				cms.Ladder = null;
			}
		}
	}

	public void OnDrawGizmosSelected()
	{
		// Recomputes the cached values so the editor reflects the current transform.
		TransformedNormal = transform.TransformVector(Normal).normalized;
		TransformedPlatformHeight = transform.position.y + PlatformHeight;
		Matrix4x4 ltow = transform.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.LookRotation(Normal), Vector3.one);
		Debug.DrawRay(transform.position, transform.TransformVector(Normal).normalized);
		Debug.DrawRay(transform.position + PlatformHeight * Vector3.up, -transform.TransformVector(Normal).normalized);
		// Magenta line at TargetWallOffset along Normal, from the base up to platform height.
		Debug.DrawLine(ltow.MultiplyPoint3x4(Vector3.forward * TargetWallOffset), ltow.MultiplyPoint3x4(new Vector3(0, PlatformHeight, TargetWallOffset)), Color.magenta);
	}
}
