/*
 * Shared physics queries. It builds inertia tensors, runs filtered raycasts, and does casts driven
 * by RaycastSettings, including casts against a posed copy of a collider. It also has box overlap
 * checks for doors, tests for whether a point is inside cliff geometry, material lookup from hits,
 * and a sphere point generator. The static buffers and _lastHit are reused by every call, so each
 * call overwrites the previous results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class PhysicsHelpers
{
	public static int STATIC_PHYSICAL_MASK = 6356993;
	public static int DYNAMIC_PHYSICAL_MASK = 536903680;
	public static int PHYSICAL_MASK = DYNAMIC_PHYSICAL_MASK | STATIC_PHYSICAL_MASK;

	public static int HITBOX_MASK = 32768;
	public static int PHYSICALSTATIC_ANDHITBOX_MASK = STATIC_PHYSICAL_MASK | HITBOX_MASK;

	private static RaycastHit _lastHit;

	/// <summary>
	/// Non-alloc queries fill at most 255 entries; any further hits are dropped.
	/// </summary>
	private static RaycastHit[] _hitBuffer = new RaycastHit[255];

	private static HashSet<Collider> _expectedColliders = new HashSet<Collider>();

	public static Collider[] ColliderBuffer = new Collider[255];

	/// <summary>
	/// Inertia of a solid box per unit mass. For a box (1,2,3): x = (4+9)/12 ≈ 1.083, y = (1+9)/12
	/// ≈ 0.833, z = (1+4)/12 ≈ 0.417.
	/// </summary>
	public static Vector3 GetUnscaledInertiaTensorForBox(Vector3 boxSize)
	{
		float factor = 1f / 12f;
		float x = factor * (boxSize.y * boxSize.y + boxSize.z * boxSize.z);
		float y = factor * (boxSize.x * boxSize.x + boxSize.z * boxSize.z);
		float z = factor * (boxSize.x * boxSize.x + boxSize.y * boxSize.y);
		return new Vector3(x, y, z);
	}

	public static RaycastHit? RaycastScene(GameObject localRoot, Vector3 origin, Vector3 direction, float distance)
	{
		// RaycastAll returns hits in no set order, so the loop keeps the nearest one that
		// qualifies. The result is null when none qualifies.
		RaycastHit[] hits = Physics.RaycastAll(origin, direction, distance, (int)LayerMaskManager.WeaponHit);
		RaycastHit? closest = null;
		double closestDistance = double.MaxValue;
		for (int i = 0; i < hits.Length; i++)
		{
			NetworkEntityManagerBase entity = GameObjectExtensions.GetComponentInAncestors<NetworkEntityManagerBase>(hits[i].transform);
			HitboxIdentifier hitbox = hits[i].transform.GetComponent<HitboxIdentifier>();
			// Skips hits under the entity whose GameObject is localRoot. Also skips trigger
			// colliders that have no HitboxIdentifier, unless they are on layer 23.
			if ((entity != null && entity.gameObject == localRoot) || (hitbox == null && hits[i].collider.isTrigger && hits[i].collider.gameObject.layer != 23))
			{
				continue;
			}
			if (hits[i].distance < closestDistance)
			{
				closest = hits[i];
				closestDistance = hits[i].distance;
			}
		}
		return closest;
	}

	public static bool CastWorldFromSettings(Vector3 origin, Vector3 direction, float distance, RaycastSettings castSettings, out RaycastHit castResult, int layermask)
	{
		bool hit;
		// The capsule cast uses both Point offsets and Radius; the ray cast uses only Point1.
		if (castSettings.UseCapsule)
		{
			hit = Physics.CapsuleCast(origin + castSettings.Point1, origin + castSettings.Point2, castSettings.Radius, direction, out castResult, distance, layermask);
		}
		else
		{
			hit = Physics.Raycast(origin + castSettings.Point1, direction, out castResult, distance, layermask);
		}
		return hit;
	}

	/// <summary>
	/// Casts against a collider copy that sits at the world origin as if it were posed at position,
	/// rotation and uniform scale: the cast is moved into the copy's frame and the hit moved back.
	/// A cast that misses the collider but passes within tolerance of its bounds still hits, at the
	/// bounds point closest to where it passes.
	/// </summary>
	public static bool CastColliderFromSettings(Vector3 position, Quaternion rotation, float scale, Collider collider, Vector3 origin, Vector3 direction, float distance, RaycastSettings castSettings, out RaycastHit castResult, float tolerance)
	{
		castResult = default(RaycastHit);
		if (collider == null)
		{
			return false;
		}
		// A zero scale falls back to 1 so nothing divides by zero. The final point is then
		// multiplied by the real scale, so it collapses onto position.
		float invScale = scale != 0f ? 1f / scale : 1f;
		Quaternion inverse = Quaternion.Inverse(rotation);
		// The cast is moved into the copy's frame by translating, then rotating, then dividing by
		// scale. At scale 2 a distance of 10 becomes 5 in local units.
		Ray localRay = new Ray(inverse * (origin + castSettings.Point1 - position) * invScale, inverse * direction);
		float localDistance = distance * invScale;
		RaycastHit localHit;
		if (!collider.Raycast(localRay, out localHit, localDistance))
		{
			Bounds bounds = collider.bounds;
			// Expand adds to the full size, so adding 2*tolerance/scale grows each side by
			// tolerance in world units.
			bounds.Expand(tolerance * 2f * invScale);
			float enter;
			if (!bounds.IntersectRay(localRay, out enter) || enter > localDistance)
			{
				return false;
			}
			Vector3 passPoint = localRay.GetPoint(enter);
			localHit.collider = collider;
			localHit.point = collider.ClosestPointOnBounds(passPoint);
			localHit.normal = (passPoint - localHit.point).normalized;
			localHit.distance = enter;
		}
		castResult = localHit;
		// The hit is mapped back by scale, rotate and translate. A local hit at distance 3 and
		// scale 2 reports a distance of 6.
		castResult.point = position + rotation * (localHit.point * scale);
		castResult.normal = rotation * localHit.normal;
		castResult.distance = localHit.distance * scale;
		return true;
	}

	public static bool CastWorldFromSettingsWithCheatRadius(Vector3 origin, Vector3 direction, float distance, RaycastSettings castSettings, out RaycastHit castResult, int cheatLayerMask, int allLayerMask)
	{
		RaycastHit rayHit;
		RaycastHit sphereHit;
		float rayDistance = float.MaxValue;
		float sphereDistance = float.MaxValue;
		// The ray tests allLayerMask and the sphere tests only cheatLayerMask. When both miss,
		// castResult is the default hit.
		bool rayHitFound = Physics.Raycast(origin + castSettings.Point1, direction, out rayHit, distance, allLayerMask);
		bool sphereHitFound = Physics.SphereCast(origin + castSettings.Point1, castSettings.Radius, direction, out sphereHit, distance, cheatLayerMask);
		if (!rayHitFound && !sphereHitFound)
		{
			castResult = rayHit;
			return false;
		}
		if (rayHitFound)
		{
			// Subtracting 3 favours the ray. For example, a ray hit at 10 and a sphere hit at 8
			// compare as 7 against 8, so the ray hit is returned.
			rayDistance = rayHit.distance - 3f;
		}
		if (sphereHitFound)
		{
			sphereDistance = sphereHit.distance;
		}
		if (rayDistance < sphereDistance)
		{
			castResult = rayHit;
		}
		else
		{
			castResult = sphereHit;
		}
		return true;
	}

	public static bool IsDoorBlocked(BoxCollider doorCollider, Vector3 inflatedScale)
	{
		Vector3 scale = doorCollider.transform.lossyScale;
		Quaternion rotation = doorCollider.transform.rotation;
		// The centre offset uses the transform's lossy scale. The box size is multiplied only by
		// inflatedScale, then halved into extents.
		Vector3 center = doorCollider.transform.position + rotation * Vector3.Scale(doorCollider.center, scale);
		return PlayerOrVehicleInBox(center, rotation, Vector3.Scale(doorCollider.size, inflatedScale) / 2f);
	}

	public static bool PlayerOrVehicleInBox(Vector3 boxCenter, Quaternion boxRotation, Vector3 boxExtents)
	{
		DebugHelper.DrawCube(boxCenter, boxExtents, boxRotation, Color.magenta, 10f);
		// Every call draws the test box for ten seconds before the overlap test with a fixed layer
		// mask.
		return Physics.CheckBox(boxCenter, boxExtents, boxRotation, 537001984);
	}

	/// <summary>
	/// Returns true as soon as one cliff collider within 15 units cannot be hit by a ray from
	/// position toward that collider's transform position within 100 units. Returns false
	/// otherwise, and also when no cliff colliders are near.
	/// </summary>
	public static bool IsInRockSimple(Vector3 position)
	{
		int count = Physics.OverlapSphereNonAlloc(position, 15f, ColliderBuffer, (int)LayerMaskManager.OwnershipStakeValidation);
		for (int i = 0; i < count; i++)
		{
			Collider collider = ColliderBuffer[i];
			// Only colliders whose GameObject name contains "Cliff" count.
			if (collider.transform == null || !collider.transform.gameObject.name.Contains("Cliff"))
			{
				continue;
			}
			Ray ray = new Ray(position, collider.transform.position - position);
			RaycastHit hit;
			if (!collider.Raycast(ray, out hit, 100f))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts cliff surfaces crossed on the upward pass and on the downward pass over the same
	/// 5000-unit segment. Returns true when the two counts differ.
	/// </summary>
	public static bool IsInRock(Vector3 position, bool debug = false)
	{
		Ray ray = default(Ray);
		ray.origin = position;
		ray.direction = Vector3.up;
		float remaining = 5000f;
		int outCount = 0;
		_expectedColliders.Clear();
		// The scene cast only finds which cliff colliders lie on the line. Each one is then cast
		// alone, repeatedly, to count all of its surfaces along the ray.
		int hitCount = Physics.RaycastNonAlloc(ray, _hitBuffer, remaining, (int)LayerMaskManager.OwnershipStakeValidation, QueryTriggerInteraction.Ignore);
		if (debug)
		{
			DebugHelper.DrawCube(ray.origin, Vector3.one * 0.1f, Quaternion.identity, Color.white, 30f);
			Debug.DrawLine(ray.origin, ray.origin + ray.direction * remaining, Color.grey, 30f);
		}
		for (int i = 0; i < hitCount; i++)
		{
			RaycastHit hit = _hitBuffer[i];
			if (hit.transform == null || !hit.transform.gameObject.name.Contains("Cliff"))
			{
				continue;
			}
			_expectedColliders.Add(hit.collider);
		}
		if (_expectedColliders.Count > 0)
		{
			foreach (Collider collider in _expectedColliders)
			{
				ray.origin = position;
				remaining = 5000f;
				while (collider.Raycast(ray, out _lastHit, remaining))
				{
					if (debug)
					{
						Debug.Log(string.Format("hit on way up @ {0}, hit {1}", _lastHit.point, _lastHit.transform.name), _lastHit.transform);
						Debug.DrawLine(_lastHit.point, _lastHit.point + Vector3.up * -0.1f, Color.magenta, 30f);
					}
					// Each repeat restarts 0.01 past the last hit so the same point is not hit
					// again. For example, a hit at distance 2 moves the origin up 2.01 and cuts
					// the remaining distance from 5000 to 4997.99.
					ray.origin = ray.origin + Vector3.up * (_lastHit.distance + 0.01f);
					remaining -= _lastHit.distance + 0.01f;
					if (_lastHit.transform != null && _lastHit.transform.gameObject.name.Contains("Cliff"))
					{
						outCount++;
					}
				}
			}
		}
		// The downward pass starts 5000 above position and ends at position, covering the same
		// segment as the upward pass.
		ray.origin = position + Vector3.up * 5000f;
		ray.direction = Vector3.down;
		remaining = 5000f;
		int inCount = 0;
		_expectedColliders.Clear();
		hitCount = Physics.RaycastNonAlloc(ray, _hitBuffer, remaining, (int)LayerMaskManager.OwnershipStakeValidation, QueryTriggerInteraction.Ignore);
		if (debug)
		{
			Debug.DrawLine(ray.origin, ray.origin + ray.direction * remaining, Color.grey, 30f);
		}
		for (int i = 0; i < hitCount; i++)
		{
			RaycastHit hit = _hitBuffer[i];
			if (hit.transform == null || !hit.transform.gameObject.name.Contains("Cliff"))
			{
				continue;
			}
			_expectedColliders.Add(_hitBuffer[i].collider);
		}
		if (_expectedColliders.Count > 0)
		{
			if (debug)
			{
				Debug.Log(string.Format("missed {0} expected colliders, running explicit casts", _expectedColliders.Count));
			}
			foreach (Collider collider in _expectedColliders)
			{
				ray.origin = position + Vector3.up * 5000f;
				remaining = 5000f;
				while (collider.Raycast(ray, out _lastHit, remaining))
				{
					if (debug)
					{
						Debug.Log(string.Format("hit on way down @ {0}, hit {1}", _lastHit.point, _lastHit.transform.name), _lastHit.transform);
						Debug.DrawLine(_lastHit.point, _lastHit.point + Vector3.up * 0.1f, Color.cyan, 30f);
					}
					ray.origin = ray.origin + Vector3.down * (_lastHit.distance + 0.01f);
					remaining -= _lastHit.distance + 0.01f;
					if (_lastHit.transform != null && _lastHit.transform.gameObject.name.Contains("Cliff"))
					{
						inCount++;
					}
				}
			}
		}
		if (debug)
		{
			Debug.Log(string.Format("rock check outCount:{0}, inCount:{1}", outCount, inCount));
		}
		return inCount != outCount;
	}

	/// <summary>
	/// Precedence is the attachment's prefab material, then a MaterialConfig on the hit or an
	/// ancestor, then Dirt.
	/// </summary>
	public static EMaterialType GetMaterialFromHit(HitInfo hit)
	{
		AttachmentData attachment = StructureManager.GetAttachment(hit);
		EMaterialType material = EMaterialType.Dirt;
		if (attachment != null)
		{
			material = attachment.Prefab.GetMaterialType();
		}
		else
		{
			MaterialConfig config = GameObjectExtensions.GetComponentInAncestors<MaterialConfig>(hit.Transform);
			if (config != null)
			{
				material = config.Material;
			}
		}
		return material;
	}

	/// <summary>
	/// Same as the overload above, except terrain hits use TerrainMaterialLookup at the hit point.
	/// minableEffect is set only from a MaterialConfig and is null otherwise.
	/// </summary>
	public static EMaterialType GetMaterialFromHit(HitInfo hit, out EntityFluidEffectKey minableEffect)
	{
		AttachmentData attachment = StructureManager.GetAttachment(hit);
		EMaterialType material = EMaterialType.Dirt;
		minableEffect = null;
		if (attachment != null)
		{
			material = attachment.Prefab.GetMaterialType();
		}
		else if (hit.Collider is TerrainCollider)
		{
			TerrainMaterialLookup lookup = hit.Transform.GetComponent<TerrainMaterialLookup>();
			if (lookup != null)
			{
				material = lookup.GetMaterialAtPoint(hit.Point);
			}
		}
		else
		{
			MaterialConfig config = GameObjectExtensions.GetComponentInAncestors<MaterialConfig>(hit.Transform);
			if (config != null)
			{
				material = config.Material;
				minableEffect = config.MinableEffect;
			}
		}
		return material;
	}

	public static bool IsPlayerMachineOverlap(Vector3 position)
	{
		float radius = 0.36f;
		float height = 1.5f;
		float centerHeight = 0.85f;
		// bottom = 0.85 - 0.75 = 0.1. Sphere centres sit at 0.46 and 1.24, so the capsule spans
		// 0.1 to 1.6 above position.
		float bottom = centerHeight - height / 2f;
		Vector3 start = position + Vector3.up * (bottom + radius);
		Vector3 end = start + Vector3.up * (height - 2f * radius);
		// Trigger colliders on the machine layers are ignored.
		return Physics.CheckCapsule(start, end, radius, (int)LayerMaskManager.Machines, QueryTriggerInteraction.Ignore);
	}

	/// <summary>
	/// Yields both poles plus (latitudeCount - 1) rings of longnitudeCount points. Latitude 3 and
	/// longitude 4 give 10 points, with rings at 60 and 120 degrees from up. A latitudeCount of 0
	/// makes Enumerable.Range throw during enumeration.
	/// </summary>
	public static IEnumerator<Vector3> GenerateUnitSphereEnumerator(int longnitudeCount, int latitudeCount)
	{
		float radius = 1f;
		float pi = Mathf.PI;
		float twoPi = pi * 2f;
		yield return (Vector3.up * radius).normalized;
		foreach (int lat in Enumerable.Range(0, latitudeCount - 1))
		{
			float latAngle = pi * (lat + 1) / latitudeCount;
			float latSin = Mathf.Sin(latAngle);
			float latCos = Mathf.Cos(latAngle);
			foreach (int lon in Enumerable.Range(0, longnitudeCount))
			{
				// Longitude angles are evenly spaced. With 4, they are 0, 90, 180 and 270 degrees.
				float lonAngle = twoPi * (lon != longnitudeCount ? lon : 0) / longnitudeCount;
				float lonSin = Mathf.Sin(lonAngle);
				float lonCos = Mathf.Cos(lonAngle);
				yield return (new Vector3(latSin * lonCos, latCos, latSin * lonSin) * radius).normalized;
			}
		}
		yield return (Vector3.up * -radius).normalized;
	}
}
