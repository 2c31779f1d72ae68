/*
 * Drives a Unity CharacterController for grounded movement and checks what it did. Move finds the
 * ground with GroundCast and may snap the feet onto it. It then passes the velocity to
 * CharacterController.Move, and undoes moves whose measured speed exceeds the request by more than
 * CorrectionMarginOfError. _velocity is set before that call because OnControllerColliderHit,
 * raised during it, clips _velocity, and Move returns the clipped value. GroundCast also records
 * LastGroundedTouch, which GetGroundedMaterial reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute(Full = true)]
[RequireComponent(typeof(CharacterController))]
public class CharacterControllerSlow : NetworkEntityComponentBase, ICharacterControllerGrounded
{
	public float CurrentHeight
	{
		get
		{
			return this._characterController.height;
		}
	}

	public void Awake()
	{
		this._transform = base.transform;
		this._characterController = base.GetComponent<CharacterController>();
		// The radius is read once here; GroundCast does not see later radius changes.
		this._radius = this._characterController.radius;
	}

	public Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane, bool snapToGround)
	{
		Vector3 startPosition = this._transform.position;
		this._isGrounded = false;
		this._velocity = velocity;
		int playerMoveSlow = LayerMaskManager.PlayerMoveSlow;
		float groundHeight;
		IsGrounded = this.GroundCast(startPosition, out groundPlane, out groundHeight, playerMoveSlow);
		// leavingSpeed is the speed away from the ground plane; above MinLeavingVelocity the character is
		// treated as leaving the ground, like a jump.
		float leavingSpeed = Vector3.Dot(this._velocity, groundPlane);
		Vector3 snapOffset = Vector3.zero;
		// feetAboveGround is the feet's height above ground; snapping only pulls down from less than
		// StepHeight above.
		float feetAboveGround = startPosition.y + this.PositionToFeetYDistance - groundHeight;
		if (snapToGround)
		{
			// Speed away from the ground above MinLeavingVelocity (5 by default) marks the
			// character airborne and skips snapping.
			if (!(leavingSpeed > this.MinLeavingVelocity))
			{
				if (IsGrounded)
				{
					// Feet below the ground by less than StepHeight are lifted onto it. For
					// example, with StepHeight 0.5 and the feet 0.3 under, snapOffset.y is +0.3
					// and the velocity is clipped against the plane.
					if (feetAboveGround < 0f && feetAboveGround > -this.StepHeight)
					{
						snapOffset = new Vector3(startPosition.x, groundHeight - this.PositionToFeetYDistance, startPosition.z) - startPosition;
						this._velocity = Mathfx.QuakeClip(this._velocity, groundPlane, 1.011f);
					}
				}
				else if (feetAboveGround < 0.1f)
				{
					// This runs when GroundCast returned false. If nothing was hit, groundHeight
					// is -9999, so feetAboveGround is large and this branch is skipped.
					snapOffset = new Vector3(startPosition.x, groundHeight - this.PositionToFeetYDistance, startPosition.z) - startPosition;
					this._velocity = Mathfx.QuakeClip(this._velocity, groundPlane, 1.011f);
					IsGrounded = true;
				}
			}
			else
			{
				IsGrounded = false;
			}
		}
		// With collisions off, Move returns early while _countDown is positive. Each completed
		// move sets it to 2, so two calls pass before collisions come back on. A disabled
		// controller never moves.
		if (!this._characterController.detectCollisions)
		{
			if (!this._characterController.enabled)
			{
				return this._velocity;
			}
			if (this._countDown > 0)
			{
				this._countDown--;
				return this._velocity;
			}
			this._characterController.detectCollisions = true;
		}
		// The snap offset is applied in the same call as the motion, and OnControllerColliderHit
		// may change _velocity during it.
		this._characterController.Move(this._velocity * deltaTime + snapOffset);
		Vector3 position = this._transform.position;
		Vector3 moved = position - startPosition;
		// Each axis is compared with the request plus the margin. For example, with margin 5,
		// requested x 3 and measured x 9, 9 is more than 8, so the position reverts.
		Vector3 actualVelocity = moved / deltaTime;
		float correctionMarginOfError = this.CorrectionMarginOfError;
		bool reverted = false;
		if (Mathf.Abs(actualVelocity.z) > Mathf.Abs(this._velocity.z) + correctionMarginOfError)
		{
			this._transform.position = startPosition;
			reverted = true;
		}
		if (!reverted && Mathf.Abs(actualVelocity.x) > Mathf.Abs(this._velocity.x) + correctionMarginOfError)
		{
			this._transform.position = startPosition;
			reverted = true;
		}
		// An unexpected rise is undone outright on clients. On the server it is undone only if a
		// capsule 2 tall would not fit or MoveWasLegal finds geometry in the path. reverted stays
		// false here, so the check below still runs.
		if (!reverted && actualVelocity.y > Mathf.Abs(this._velocity.y) + correctionMarginOfError)
		{
			if (!uLink.Network.isServer)
			{
				this._transform.position = startPosition;
				this._velocity.y = 0f;
			}
			else if (!this.CanStandUp(2f))
			{
				this._transform.position = startPosition;
				this._velocity.y = 0f;
			}
			else if (!this.MoveWasLegal(startPosition, position))
			{
				this._transform.position = startPosition;
				this._velocity.y = 0f;
			}
		}
		if (!reverted)
		{
			// If the requested vertical speed overshoots twice the measured one, the measured
			// value is returned. For example, a request of -10 with -3 measured gives -10 < -6, so
			// -3 is returned.
			if ((this._velocity.y < 0f && this._velocity.y < actualVelocity.y * 2f) || (this._velocity.y > 0f && this._velocity.y > actualVelocity.y * 2f))
			{
				this._velocity.y = actualVelocity.y;
			}
		}
		this._countDown = 2;
		return this._velocity;
	}

	/// <summary>
	/// Casts three rays from the old position along the displacement, at the capsule's bottom,
	/// centre and top heights. The move is legal only if none of them hits non-trigger geometry.
	/// </summary>
	private bool MoveWasLegal(Vector3 oldPos, Vector3 newPos)
	{
		LayerMask mask = LayerMaskManager.PlayerMoveSlow;
		Vector3 direction = newPos - oldPos;
		float magnitude = direction.magnitude;
		float halfHeight = this._characterController.height / 2f;
		float top = this._characterController.center.y + halfHeight;
		float bottom = this._characterController.center.y - halfHeight;
		return !Physics.Raycast(oldPos + Vector3.up * bottom, direction, magnitude, mask, QueryTriggerInteraction.Ignore) && !Physics.Raycast(oldPos + Vector3.up * (halfHeight + bottom), direction, magnitude, mask, QueryTriggerInteraction.Ignore) && !Physics.Raycast(oldPos + Vector3.up * top, direction, magnitude, mask, QueryTriggerInteraction.Ignore);
	}

	public EMaterialType GetGroundedMaterial()
	{
		// With no recorded ground touch, the material falls back to Dirt.
		if (this.LastGroundedTouch.Transform == null)
		{
			return EMaterialType.Dirt;
		}
		return Singleton<EffectManager>.Instance.GetMaterial(this.LastGroundedTouch);
	}

	public void SetHeight(float height)
	{
		// Keeps the capsule bottom FootOffset above the transform. For example, height 1.8 gives a
		// centre of 1.0 and a bottom of 0.1.
		float centreY = height / 2f + this.FootOffset;
		this._characterController.height = height;
		this._characterController.center = Vector3.up * centreY;
	}

	public bool CanStandUp(float height)
	{
		LayerMask playerStandUp = LayerMaskManager.PlayerStandUp;
		float radius = this._characterController.radius;
		// This is the centre of the capsule's bottom sphere.
		Vector3 origin = this._transform.position + this._characterController.center - Vector3.up * this._characterController.height / 2f + Vector3.up * radius;
		GameObject ownObject = base.gameObject;
		// Casts the bottom sphere up by height minus the diameter, so a clear cast means a capsule
		// that tall fits; hits on this object are ignored.
		int hitCount = Physics.SphereCastNonAlloc(origin, radius, Vector3.up, CharacterControllerSlow._hitBuffer, height - radius * 2f, playerStandUp, QueryTriggerInteraction.Ignore);
		// Hits on this object's own colliders are skipped. _hitBuffer holds at most 20 hits and is
		// shared by all instances.
		for (int i = 0; i < hitCount; i++)
		{
			if (CharacterControllerSlow._hitBuffer[i].collider.gameObject != ownObject)
			{
				return false;
			}
		}
		if (!uLink.Network.isServer)
		{
			return true;
		}
		// On the server, standing is also refused near a door that began closing within the last
		// second, is within 4 units (squared distance 16) and sits no more than 0.5 below the
		// origin.
		Dictionary<Transform, DoorSingle>.Enumerator enumerator = DoorSingle.GetEnumerator();
		float time = Time.time;
		while (enumerator.MoveNext())
		{
			DoorSingleServer door = (DoorSingleServer)enumerator.Current.Value;
			if (origin.y <= door.transform.position.y + 0.5f)
			{
				if (time - door.LastCloseStart <= 1f)
				{
					if ((door.transform.position - origin).sqrMagnitude <= 16f)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	public void EmptyMove()
	{
		this._characterController.Move(Vector3.zero);
	}

	public void OnControllerColliderHit(ControllerColliderHit hit)
	{
		// Unity raises this for each contact during CharacterController.Move. Every hit, walkable
		// or not, clips _velocity against its normal.
		if (hit.normal.y > 0.7f && !this._isGrounded)
		{
			this._isGrounded = true;
		}
		this._velocity = Mathfx.QuakeClip(this._velocity, hit.normal, 1f);
	}

	/// <summary>
	/// Searches for ground from the transform position and PositionToFeetYDistance; hitPoint stays
	/// -9999 when nothing is hit.
	/// </summary>
	private bool GroundCast(Vector3 currentPosition, out Vector3 groundPlane, out float hitPoint, int mask)
	{
		RaycastHit raycastHit;
		RaycastHit probeHit;
		Vector3 castOrigin = currentPosition + Vector3.up * (this.StepHeight + 2f * this._radius + 1f);
		groundPlane = Vector3.up;
		hitPoint = -9999f;
		float feetHeight = currentPosition.y + this.PositionToFeetYDistance;
		float castDistance = this.StepHeight + this._radius * 6f;
		// A controller shorter than 2 starts the cast 0.5 lower, but its end point stays the same.
		if (this.CurrentHeight < 2f)
		{
			castDistance -= 0.5f;
			castOrigin.y -= 0.5f;
		}
		if (!Physics.SphereCast(castOrigin, this._radius + this.StepRadiusIncrease, Vector3.down, out raycastHit, castDistance, mask))
		{
			return false;
		}
		// Each cast that hits updates LastGroundedTouch, so the material follows the last surface
		// hit even when no ground is reported.
		this.LastGroundedTouch = new HitInfo(raycastHit);
		if (raycastHit.point.y > feetHeight + this.StepHeight && !Physics.SphereCast(castOrigin, this._radius - this.StepRadiusIncrease, Vector3.down, out raycastHit, this._radius * 4f + 1f, mask))
		{
			return false;
		}
		this.LastGroundedTouch = new HitInfo(raycastHit);
		if (raycastHit.normal.y > 0.7f)
		{
			if (raycastHit.point.y <= currentPosition.y + this.PositionToFeetYDistance)
			{
				groundPlane = raycastHit.normal;
				hitPoint = raycastHit.point.y;
				return false;
			}
		}
		Vector3 outward = new Vector3(raycastHit.point.x - castOrigin.x, 0f, raycastHit.point.z - castOrigin.z);
		outward.Normalize();
		if (!raycastHit.collider.Raycast(new Ray(raycastHit.point + outward * 0.1f + Vector3.up, Vector3.down), out probeHit, 1.5f))
		{
			if (raycastHit.normal.y > 0.7f)
			{
				if (raycastHit.point.y >= feetHeight)
				{
					groundPlane = raycastHit.normal;
					hitPoint = raycastHit.point.y;
					return true;
				}
			}
			return false;
		}
		if (probeHit.normal.y > 0.7f)
		{
			if (probeHit.point.y >= feetHeight - this.PullDownOffset)
			{
				// If the two slopes agree, the swept sphere's bottom height is used; otherwise the
				// probe's surface is used.
				if (Math.Abs(raycastHit.normal.y - probeHit.normal.y) < 0.05f)
				{
					float y = castOrigin.y + -raycastHit.distance - (this._radius + this.StepRadiusIncrease);
					groundPlane = raycastHit.normal;
					hitPoint = y;
				}
				else
				{
					groundPlane = probeHit.normal;
					hitPoint = probeHit.point.y;
				}
				return true;
			}
		}
		if (raycastHit.normal.y > 0.7f)
		{
			if (raycastHit.point.y >= currentPosition.y + this.PositionToFeetYDistance)
			{
				groundPlane = raycastHit.normal;
				hitPoint = raycastHit.point.y;
				return true;
			}
		}
		return false;
	}

	public HitInfo LastGroundedTouch;

	private Transform _transform;

	private CharacterController _characterController;

	private bool _isGrounded;

	private Vector3 _velocity;

	/// <summary>
	/// Added to the transform's y, this gives the feet height used by snapping and the ground
	/// checks.
	/// </summary>
	public float PositionToFeetYDistance;

	private float _radius;

	private static RaycastHit[] _hitBuffer = new RaycastHit[20];

	private Vector3 _lastHitLocation;

	private int _countDown;

	public float PullDownOffset = 0.2f;

	public float StepHeight = 0.5f;

	public float StepRadiusIncrease = 0.2f;

	public float MinLeavingVelocity = 5f;

	public float FootOffset = 0.1f;

	/// <summary>
	/// This is in velocity units, since it is compared with displacement divided by deltaTime.
	/// </summary>
	public float CorrectionMarginOfError = 5f;
}
