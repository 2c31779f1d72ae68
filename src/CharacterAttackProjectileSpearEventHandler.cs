/*
 * Equip-event handler for a thrown spear. On every tick except a client replay it fires one
 * projectile at full power through the character's attack configuration and passes itself as the
 * projectile's initialization callback. On the standard server tick it also takes the session's
 * root item out of the character's storage. The three InitializeProjectile methods give the root
 * item to any ItemProjectileManager on the spawned server object or on the client and proxy
 * visuals. Those methods read EventData, which is only set by WarmEvent, so warming must happen
 * before any projectile is initialized.
 */
using UnityEngine;

[SDKScript]
public class CharacterAttackProjectileSpearEventHandler : EquipEventHandlerBase, IInitializeProjectileCallback
{
	public override void HandleEvent(EquipEventData data)
	{
		CharacterAttackConfiguration attackConfiguration = data.Session.Handler.RefCache.AttackConfiguration;

		// Fires on every source except client replay, so a replayed tick never
		// spawns a second projectile.
		if (data.Session.ExecutionSource != EEventExecutionSource.ReplayTickClient)
		{
			// The scale is a field on the shared attack configuration, so it is set back to 1
			// before firing rather than reusing whatever value it last held.
			attackConfiguration.ProjectilePowerScale = 1f;
			attackConfiguration.FireProjectile(data, 1, this);
		}

		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			var storage = data.Session.Handler.RefCache.Storage;
			var item = data.Session.RootItem;
			InventoryUtilities.RemoveItem(storage, item);
		}
	}

	public void InitializeProjectileServer(SimpleProjectileManagerServer projectile)
	{
		InitializeGameObject(projectile.gameObject);
		var storage = EventData.Session.Handler.RefCache.Storage;
		var item = EventData.Session.RootItem;
		InventoryUtilities.RemoveItem(storage, item);
	}

	public void InitializeProjectileClient(SimpleProjectileManagerClient projectile)
	{
		InitializeGameObject(projectile.VisualGameObject);
	}

	public void InitializeProjectileProxy(SimpleProjectileManagerProxy projectile)
	{
		InitializeGameObject(projectile.VisualGameObject);
	}

	void InitializeGameObject(GameObject projectileVisual)
	{
		// A visual without an ItemProjectileManager is left as it is.
		var ipm = projectileVisual.GetComponent<ItemProjectileManager>();
		if (ipm != null)
		{
			ipm.SetItem(EventData.Session.RootItem);
		}
	}

	public override void OnWarmEvent(EquipEventData data)
	{
		CharacterAttackConfiguration attackConfiguration = data.Session.Handler.RefCache.AttackConfiguration;

		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer
			&& attackConfiguration.ProjectileSettings.Projectile.ProxyPrefab != null)
		{
			// The callback is registered only on the standard server tick and only when the
			// projectile has a proxy prefab; otherwise RegisteredProjectileCallback keeps its
			// previous value.
			attackConfiguration.RegisteredProjectileCallback = this;
		}
	}
}
