/*
 * Answers the grounded-controller interface without moving anything. Move always reports grounded
 * on an upward plane and returns velocity unchanged, CanStandUp always passes, and only the ground
 * material is really looked up.
 */
using UnityEngine;

[SDKScriptAttribute]
public partial class CharacterControllerProxy : HurtMonoBehavior, ICharacterControllerGrounded
{
	public EMaterialType GetGroundedMaterial()
	{
		float time = Time.time;
		// A result is reused for 0.5 seconds after each cast. A miss returns Dirt but leaves the
		// cached material unchanged.
		if (time - this._lastGroundCast < this._minGroundCastTimeout)
		{
			return this._lastMaterialType;
		}
		this._lastGroundCast = Time.time;
		RaycastHit raycastHit;
		// The ray starts 0.2 above the position and reaches 0.5 below it.
		if (!Physics.Raycast(base.transform.position + Vector3.up * 0.2f, Vector3.down, out raycastHit, 0.7f, LayerMaskManager.PlayerMoveSlow))
		{
			return EMaterialType.Dirt;
		}
		EMaterialType material = Singleton<EffectManager>.Instance.GetMaterial(new HitInfo(raycastHit));
		this._lastMaterialType = material;
		return material;
	}

	public Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane, bool snapToGround)
	{
		IsGrounded = true;
		groundPlane = Vector3.up;
		return velocity;
	}

	public void SetHeight(float height)
	{
	}

	public bool CanStandUp(float height)
	{
		return true;
	}

	public void EmptyMove()
	{
	}

	private float _lastGroundCast;

	private float _minGroundCastTimeout = 0.5f;

	private EMaterialType _lastMaterialType = EMaterialType.Dirt;
}
