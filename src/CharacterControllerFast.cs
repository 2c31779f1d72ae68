/*
 * Moves a capsule through the world with its own physics casts instead of a Unity
 * CharacterController. Move first asks GroundCast for the ground under the lower sphere and snaps
 * onto it. It then sweeps the capsule along the velocity up to NumBumps times, sliding off each
 * surface it hits. Finally it pushes the capsule out of any overlap, or restores the starting
 * position. CalculateCapsulePoints must run before Move, and NetworkStart calls it, because every
 * cast uses _point1 and _point2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterControllerFast : NetworkEntityComponentBase
{
	public CharacterControllerFast()
	{
		// The plane list is created once and cleared inside each Move call, so all calls reuse it.
		this._hitPlanes = new List<Vector3>(20);
	}

	private void Start()
	{
		this._transform = base.transform;
	}

	private void OnDrawGizmosSelected()
	{
		// Recomputes the sphere points so the gizmos follow edited fields. The spheres are drawn
		// where the last GroundCast left _gizmoLoc and _gizmoLoc2.
		this.CalculateCapsulePoints();
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(this._gizmoLoc, this.Radius);
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(this._gizmoLoc2, this.Radius + this.StepRadiusIncrease);
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		this._transform = base.transform;
		this.CalculateCapsulePoints();
	}

	public void CalculateCapsulePoints()
	{
		// With the defaults (Center y 0.93, Height 1.7, Radius 0.5), _point1.y is 0.93 + 0.85 -
		// 0.5 = 1.28 and _point2.y is 0.93 - 0.85 + 0.5 = 0.58, so the capsule's bottom is at
		// 0.08.
		this._point1 = this.Center + new Vector3(0f, this.Height / 2f + -this.Radius, 0f);
		this._point2 = this.Center + new Vector3(0f, -this.Height / 2f + this.Radius, 0f);
	}

	public Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane)
	{
		float timeLeft = deltaTime;
		int playerMoveFast = LayerMaskManager.PlayerMoveFast;
		Vector3 position = this._transform.position;
		float groundHeight;
		IsGrounded = this.GroundCast(position, velocity, out groundPlane, out groundHeight, playerMoveFast);
		// The feet are the lower sphere's bottom minus GroundCastOffset, which with the defaults
		// is position.y - 0.12. If grounded, not rising and more than 0.1 from the ground height,
		// the capsule is moved so its feet sit on the ground.
		if (IsGrounded && Math.Abs(position.y + (this._point2.y - this.Radius - this.GroundCastOffset) - groundHeight) > 0.1f && velocity.y <= 0f)
		{
			position = new Vector3(position.x, groundHeight - (this._point2.y - this.Radius - this.GroundCastOffset), position.z);
		}
		if (IsGrounded && velocity.y < 0f && groundHeight > position.y + (this._point2.y - this.Radius - this.GroundCastOffset + 0.01f))
		{
			this._hitPlanes.Add(groundPlane);
			velocity = Mathfx.QuakeClip(velocity, groundPlane, 1f);
		}
		float maxIntoPlane = 0f;
		this._hitPlanes.Clear();
		if (velocity == Vector3.zero)
		{
			return Vector3.zero;
		}
		// Each pass sweeps over the remaining time. A clear sweep completes the move; a hit
		// advances the capsule to the contact and reshapes the velocity for the next pass.
		for (int i = 0; i < this.NumBumps; i++)
		{
			Vector3 step = velocity * timeLeft;
			float magnitude = step.magnitude;
			Vector3 direction = step / magnitude;
			RaycastHit raycastHit;
			float hitFraction;
			if (this.FixCapsuleCast(position + this._point1, position + this._point2, this.Radius, direction, out raycastHit, magnitude, playerMoveFast))
			{
				hitFraction = raycastHit.distance / magnitude;
			}
			else
			{
				position += step;
				break;
			}
			position += step * hitFraction;
			// hitFraction is the fraction of the step travelled before the hit, so timeLeft keeps only the
			// unused time.
			timeLeft -= timeLeft * hitFraction;
			int j;
			// Hitting a plane already met means the last slide did not clear it. Adding its normal
			// pushes the velocity away, and the pass retries without clipping.
			for (j = 0; j < this._hitPlanes.Count; j++)
			{
				if (Vector3.Dot(raycastHit.normal, this._hitPlanes[j]) > 0.99f)
				{
					velocity += raycastHit.normal;
					break;
				}
			}
			if (j < this._hitPlanes.Count)
			{
				continue;
			}
			this._hitPlanes.Add(raycastHit.normal);
			// Clips against the first recorded plane the velocity is not clearly leaving (dot
			// below 0.1), then against each other plane the clipped velocity still heads into.
			for (j = 0; j < this._hitPlanes.Count; j++)
			{
				float intoPlane = Vector3.Dot(velocity, this._hitPlanes[j]);
				if (intoPlane < 0.1f)
				{
					if (-intoPlane > maxIntoPlane)
					{
						maxIntoPlane = -intoPlane;
					}
					Vector3 clipped = Mathfx.QuakeClip(velocity, this._hitPlanes[j], 1.001f);
					for (int k = 0; k < this._hitPlanes.Count; k++)
					{
						if (k != j)
						{
							if (Vector3.Dot(clipped, this._hitPlanes[k]) < 0.1f)
							{
								clipped = Mathfx.QuakeClip(clipped, this._hitPlanes[k], 1.001f);
								// If clipping against the second plane turns the velocity back
								// into the first, only its part along the crease of the two planes
								// is kept. If a third plane still blocks that, the move stops at
								// the current position with zero velocity.
								if (Vector3.Dot(clipped, this._hitPlanes[j]) < 0f)
								{
									Vector3 crease = Vector3.Cross(this._hitPlanes[j], this._hitPlanes[k]);
									crease.Normalize();
									float creaseSpeed = Vector3.Dot(crease, velocity);
									clipped = crease * creaseSpeed;
									for (int l = 0; l < this._hitPlanes.Count; l++)
									{
										if (l != j && l != k && Vector3.Dot(clipped, this._hitPlanes[l]) < 0.1f)
										{
											velocity = Vector3.zero;
											this.SetPosition(position);
											return velocity;
										}
									}
								}
							}
						}
					}
					velocity = clipped;
					break;
				}
			}
		}
		// The spheres are shrunk by 0.01 so that plain contact does not count as overlap.
		if (Physics.CheckSphere(position + this._point1, this.Radius - 0.01f, playerMoveFast) || Physics.CheckSphere(position + this._point2, this.Radius - 0.01f, playerMoveFast))
		{
			Vector3 lowerCentre = position + this._point2;
			RaycastHit sideHit;
			// Probes 18 horizontal directions 20 degrees apart with 0.2-long sphere casts ending
			// at the lower sphere. The first hit moves the capsule so the lower sphere's centre is
			// one Radius from the hit point.
			for (int m = 0; m < 360; m += 20)
			{
				Vector3 probeDir = Quaternion.AngleAxis((float)m, Vector3.up) * Vector3.forward;
				if (Physics.SphereCast(lowerCentre - probeDir * 0.2f, this.Radius, probeDir, out sideHit, 0.2f, playerMoveFast))
				{
					position = sideHit.point + (position - sideHit.point).normalized * this.Radius - this._point2;
					Debug.Log("correcting " + sideHit.distance);
					break;
				}
			}
			if (Physics.CheckSphere(position + this._point1, this.Radius - 0.01f, playerMoveFast) || Physics.CheckSphere(position + this._point2, this.Radius - 0.01f, playerMoveFast))
			{
				// The whole move is dropped and the transform's position from before Move is kept.
				DebugHelper.Dump("Still Hit", 3, DebugLoggingLevel.High);
				position = this._transform.position;
			}
		}
		this.SetPosition(position);
		return velocity;
	}

	public EMaterialType GetGroundedMaterial()
	{
		// Always reports Dirt; no ground material is looked up.
		return EMaterialType.Dirt;
	}

	public Vector3 GetGroundVelocity()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Height changes are ignored; the capsule shape comes only from the public fields.
	/// </summary>
	public void SetHeight(float height)
	{
	}

	/// <summary>
	/// Returns true with the ground normal and height when walkable ground lies under the lower
	/// sphere and not below the feet. The cast starts StepHeight + 2 Radius above the lower
	/// sphere's centre (1.1 with the defaults) and uses a sphere widened by StepRadiusIncrease.
	/// </summary>
	private bool GroundCast(Vector3 currentPosition, Vector3 motorDirection, out Vector3 groundPlane, out float hitPoint, int mask)
	{
		RaycastHit raycastHit;
		RaycastHit probeHit;
		Vector3 castOrigin = currentPosition + this._point2 + Vector3.up * (this.StepHeight + 2f * this.Radius);
		this._gizmoLoc = this._transform.position + this._point2;
		this._gizmoLoc2 = castOrigin + Vector3.down * (this.StepHeight + this.Radius * 4f);
		groundPlane = Vector3.up;
		hitPoint = 0f;
		float feetHeight = currentPosition.y + this._point2.y - this.Radius - this.GroundCastOffset;
		if (!Physics.SphereCast(castOrigin, this.Radius + this.StepRadiusIncrease, Vector3.down, out raycastHit, this.StepHeight + this.Radius * 6f, mask))
		{
			return false;
		}
		// A hit higher than StepHeight above the feet is cast again with a narrower sphere, so a
		// ledge caught only by the wide sphere's rim does not count as ground.
		if (raycastHit.point.y > feetHeight + this.StepHeight && !Physics.SphereCast(castOrigin, this.Radius - this.StepRadiusIncrease, Vector3.down, out raycastHit, this.StepHeight + this.Radius * 4f, mask))
		{
			return false;
		}
		// A nearly flat hit (normal y above 0.99) counts at once if it is not below the feet.
		if (raycastHit.normal.y > 0.99f)
		{
			if (raycastHit.point.y >= currentPosition.y + this._point2.y - this.Radius - this.GroundCastOffset)
			{
				groundPlane = raycastHit.normal;
				hitPoint = raycastHit.point.y;
				return true;
			}
		}
		// Otherwise the hit may be an edge. A ray from 1 above, 0.1 past the hit point
		// horizontally away from the cast centre, samples the same collider there.
		Vector3 outward = new Vector3(raycastHit.point.x - castOrigin.x, 0f, raycastHit.point.z - castOrigin.z);
		outward.Normalize();
		if (!raycastHit.collider.Raycast(new Ray(raycastHit.point + outward * 0.1f + Vector3.up, Vector3.down), out probeHit, 1.5f))
		{
			if (raycastHit.normal.y > 0.7f)
			{
				if (raycastHit.point.y >= currentPosition.y + this._point2.y - this.Radius - this.GroundCastOffset)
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
				// If the sweep and the probe agree on the slope within 0.05, the height is the
				// swept sphere's bottom where it stopped: castOrigin.y minus the distance minus
				// its radius. Otherwise the probe's point and normal are used.
				if (Math.Abs(raycastHit.normal.y - probeHit.normal.y) < 0.05f)
				{
					float y = castOrigin.y + -raycastHit.distance - (this.Radius + this.StepRadiusIncrease);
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
		// As a last resort, a walkable slope (normal y above 0.7) hit at or above the feet counts
		// as ground.
		if (raycastHit.normal.y > 0.7f)
		{
			if (raycastHit.point.y >= currentPosition.y + this._point2.y - this.Radius - this.GroundCastOffset)
			{
				groundPlane = raycastHit.normal;
				hitPoint = raycastHit.point.y;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Starts the sweep OvershootAmount behind the points and lengthens it by the same amount, so
	/// surfaces touching the start are found. A capsule miss falls back to sweeping the lower
	/// sphere alone. The distance is then measured from the real start and may be negative, down to
	/// -2 radius. For example, with OvershootAmount 0.5, a hit at 0.3 reports -0.2.
	/// </summary>
	private bool FixCapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 directionUnitVector, out RaycastHit castHit, float distance, int mask)
	{
		Vector3 backOffset = -directionUnitVector * this.OvershootAmount;
		if (!Physics.CapsuleCast(point1 + backOffset, point2 + backOffset, radius, directionUnitVector, out castHit, distance + this.OvershootAmount, mask) && !Physics.SphereCast(point2 + backOffset, radius, directionUnitVector, out castHit, distance + this.OvershootAmount, mask))
		{
			return false;
		}
		castHit.distance = Mathf.Max(castHit.distance - this.OvershootAmount, -radius * 2f);
		return true;
	}

	private void SetPosition(Vector3 newPosition)
	{
		this._transform.position = newPosition;
	}

	public float Radius = 0.5f;

	public float StepRadiusIncrease = 0.2f;

	public float StepHeight = 0.1f;

	public float OvershootAmount = 0.5f;

	public Vector3 Center = new Vector3(0f, 0.93f, 0f);

	public float Height = 1.7f;

	public float GroundCastOffset = 0.2f;

	/// <summary>
	/// Caps the sweeps per Move; after the last pass the capsule does not travel further.
	/// </summary>
	public int NumBumps = 4;

	/// <summary>
	/// How far below the feet an edge probe's surface may still count as ground.
	/// </summary>
	public float PullDownOffset = 0.2f;

	private Transform _transform;

	private Vector3 _point1;

	private Vector3 _point2;

	private Vector3 _gizmoLoc;

	private Vector3 _gizmoLoc2;

	/// <summary>
	/// Holds the normals of the surfaces hit during the current Move.
	/// </summary>
	private List<Vector3> _hitPlanes;
}
