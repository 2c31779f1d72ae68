/*
 * Moves a projectile one step per Tick and raises OnImpact when the step's cast finds a hit. Tick
 * bends velocity by gravity and passes the step length to Progress. Progress casts along that
 * step, through the ballistics manager with an optional hitbox hint on the server, or as a world
 * cast on a client. On a hit with DetectHits set, HandleImpact builds a HitInfo and the position
 * snaps to the hit point. Otherwise the projectile advances and loses a little speed to damping.
 * Position and Velocity are the shared state, and OnNetInstantiate zeroes both.
 */
using System;
using UnityEngine;

public class BulletProjectilePhysics : HurtMonoBehavior
{
	public Vector3 Position;

	public Vector3 Velocity;

	public ProjectileConfiguration ProjectileConfiguration;

	public float ArrowGlide;

	public bool DetectHits;

	public bool DetectHitboxHits;

	public float DampingAmount = 0.01f;

	public Vector3 GravityVector = new Vector3(0f, -30f, 0f);

	public bool AllowHeadshots = true;

	[field: NonSerialized]
	public event Action<HitInfo> OnImpact;

	public void OnNetInstantiate()
	{
		Position = Vector3.zero;
		Velocity = Vector3.zero;
	}

	public void Tick(float deltaTime, EventHitboxHint hint = null)
	{
		// Below a squared speed of 0.1 raw gravity is used, so no look rotation is built from a
		// near-zero velocity; faster shots have gravity clipped against their own up axis by
		// ArrowGlide.
		Vector3 gravity = ((Velocity.sqrMagnitude < 0.1f) ? GravityVector : Mathfx.QuakeClip(GravityVector, Quaternion.LookRotation(Velocity) * Vector3.up, ArrowGlide));
		Velocity += gravity * deltaTime;
		float speed = Velocity.magnitude;
		Vector3 normalizedVelocity = Velocity / speed;
		// For example, a speed of 100 over a 0.02 s tick gives a cast 2 units long.
		float travelDistance = speed * deltaTime;
		Progress(deltaTime, normalizedVelocity, travelDistance, hint);
	}

	protected virtual void Progress(float deltaTime, Vector3 normalizedVelocity, float travelDistance, EventHitboxHint hint)
	{
		RaycastHit hitInfo;
		bool hasHit = false;
		if (uLink.Network.isServer)
		{
			hasHit = Singleton<BallisticsManagerBase>.Instance.Server().ProgressPhysicalWithHint(hint, Position, normalizedVelocity, travelDistance, ProjectileConfiguration.RaycastSettings, out hitInfo, out var hintedHitbox);
			// The hint is dropped when the server cast did not use the hinted hitbox, so
			// HandleImpact falls back to the collider that was hit.
			if (!hintedHitbox)
			{
				hint = null;
			}
		}
		else
		{
			hasHit = PhysicsHelpers.CastWorldFromSettingsWithCheatRadius(Position, normalizedVelocity, travelDistance, ProjectileConfiguration.RaycastSettings, out hitInfo, PhysicsHelpers.HITBOX_MASK, PhysicsHelpers.PHYSICALSTATIC_ANDHITBOX_MASK);
		}
		// With DetectHits off, hits are ignored and the projectile keeps flying through them.
		if (DetectHits && hasHit)
		{
			HandleImpact(hitInfo, hint);
			Position = hitInfo.point;
		}
		else
		{
			// Damping is only applied on steps without a hit; for example, DampingAmount 0.01 and
			// a 0.02 s tick remove 0.02% of the velocity.
			Position += Velocity * deltaTime;
			Velocity -= Velocity * DampingAmount * deltaTime;
		}
	}

	public void HandleImpact(RaycastHit hit, EventHitboxHint hint)
	{
		HitInfo info = new HitInfo(hit);
		info.Transform = ((hint == null) ? hit.collider.transform : hint.ServerTransform);
		info.HitboxIdentifier = RefTrackedBehavior<HitboxIdentifier>.GetByTransform(info.Transform);
		if (info.HitboxIdentifier != null)
		{
			// When headshots are disallowed, a head hitbox counts as the chest.
			info.HitBox = ((!AllowHeadshots && info.HitboxIdentifier.Item == EHitboxItem.Head) ? EHitboxItem.Chest : info.HitboxIdentifier.Item);
		}
		// A hint overrides the hitbox, point and transform taken from the raycast, with the point
		// rebuilt from the hinted server transform plus its offset.
		if (hint != null)
		{
			info.HitBox = ((!AllowHeadshots && hint.Hitbox == EHitboxItem.Head) ? EHitboxItem.Chest : hint.Hitbox);
			info.Point = hint.ServerTransform.position + hint.ImpactPositionEntityOffset;
			info.Transform = ((hint.HitboxIdentifier == null) ? hint.ServerTransform : ((Component)hint.HitboxIdentifier).transform);
		}
		if (this.OnImpact != null)
		{
			this.OnImpact(info);
		}
	}
}
