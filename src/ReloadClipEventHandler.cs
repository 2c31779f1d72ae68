/*
 * Equip-event handler that moves ammo from the stored count into the weapon on every execution
 * source. The actual ammo items are consumed only on the standard server tick, and durability wear
 * is applied according to the amount loaded.
 */
using UnityEngine;

[SDKScript]
public class ReloadClipEventHandler : EquipEventHandlerBase
{
	public bool SingleBullet = false;

	public override void HandleEvent(EquipEventData data)
	{
		var weapon = data.Session.WeaponAmmoCountVariable;
		var inventory = data.Session.StorageAmmoCountVariable;

		ItemComponentAmmoStorage storage = data.Session.AmmoStorage;
		int capType = storage.MaxAmmo;
		ItemGeneratorStaticAsset ammo = storage.AmmoConfig.AmmoType;

		var weaponAmmo = weapon.value;
		var inventoryAmmo = inventory.value;
		// Example: with MaxAmmo 30, 12 rounds in the weapon and 10 in storage, amount is min(10,
		// 18) = 10. With SingleBullet set, it is min(10, 1) = 1.
		var amount = Mathf.Min(inventoryAmmo, !SingleBullet ? capType - weaponAmmo : 1);

		weapon.value = (weaponAmmo + amount);
		inventory.value = (inventoryAmmo - amount);

		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			InventoryUtilities.ConsumeItem(data.Session.Handler.RefCache.Storage, ammo, amount);
		}

		if (data.Session.Durability != null)
		{
			data.Session.Durability.TriggerWear(data.Session.RootItem, amount);
		}
	}
}
