/*
 * Explosion configured through SetData with an ExplosionConfiguration and triggered by Explode.
 */
using UnityEngine;

public interface IExplosion
{
	void Explode();

	void SetData(ExplosionConfiguration configuration);
}
