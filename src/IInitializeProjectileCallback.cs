/*
 * Initialises a projectile in each of three roles: server, client and proxy manager.
 */
using UnityEngine;

public interface IInitializeProjectileCallback
{
	void InitializeProjectileServer(SimpleProjectileManagerServer projectile);

	void InitializeProjectileClient(SimpleProjectileManagerClient projectile);

	void InitializeProjectileProxy(SimpleProjectileManagerProxy projectile);
}
