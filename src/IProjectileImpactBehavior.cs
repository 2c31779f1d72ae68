/*
 * Handles projectile impacts on server and client from hit info and velocity, returning a Vector3
 * and carrying entity effects.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IProjectileImpactBehavior
{
	IList<IEntityEffect> EntityEffects { get; set; }

	Vector3 ImpactServer(HitInfo hitInfo, Vector3 velocity, GameObject source, int eventHash);

	Vector3 ImpactClient(HitInfo hit, Vector3 velocity, GameObject source = null);
}
