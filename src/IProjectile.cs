/*
 * Projectile launched from a position with rotation, velocity, source GameObject, owner flag and
 * start time, exposing its impact behaviour and GameObject.
 */
using UnityEngine;

public interface IProjectile
{
	void Launch(Vector3 fromPosition, Quaternion initialRotation, Vector3 initialVelocity, GameObject source, bool isOwner = false, float initialTime = 0f);

	IProjectileImpactBehavior GetImpactBehavior();

	GameObject GetGameObject();

	void SetData(bool owner, GameObject source);
}
