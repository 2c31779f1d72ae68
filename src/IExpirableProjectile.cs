/*
 * Projectile that can be told to perform its server-side impact.
 */
using UnityEngine;

public interface IExpirableProjectile
{
	void ServerImpact();
}
