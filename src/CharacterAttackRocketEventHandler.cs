/*
 * Equip-event handler for a rocket shot. On non-replay client ticks it triggers the muzzle flash.
 * On the standard server tick it network-instantiates RocketPrefab at the attack configuration's
 * target origin and rotation, gives the spawned explosive the explosion settings of the loaded
 * ammo type, and stops the rocket from registering hits on its shooter. The weapon's ammo count
 * drops by one on every execution source, replay included, whenever the session has that variable.
 */
using UnityEngine;

[SDKScript]
public class CharacterAttackRocketEventHandler : EquipEventHandlerBase
{
	public GameObject RocketPrefab;

	public override void HandleEvent(EquipEventData data)
	{
		if (data.Session.ExecutionSource != EEventExecutionSource.ReplayTickClient)
		{
			if (data.Session.ExecutionSource != EEventExecutionSource.StandardTickServer)
			{
				data.Session.Handler.RefCache.RenderManager.AnimationInputs.TriggerMuzzleFlash();
			}

			if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
			{
				AttemptRocketFire(data);
			}
		}

		if (data.Session.WeaponAmmoCountVariable != null)
		{
			// The ammo count is decremented outside the replay check, so client replays also spend
			// ammo and stay in step with the standard ticks.
			data.Session.WeaponAmmoCountVariable.value--;
		}
	}

	void AttemptRocketFire(EquipEventData data)
	{
		var netConfig = RocketPrefab.GetComponent<NetworkInstantiateConfig>();

		CharacterAttackConfiguration attackConfiguration = data.Session.Handler.RefCache.AttackConfiguration;
		Vector3 origin;
		Quaternion direction;
		attackConfiguration.GetTargetData(out origin, out direction);

		var go = HNetworkManager.Instance.NetInstantiate(netConfig, origin, direction, 0, ushort.MaxValue);
		var explosive = go.GetComponent<ExplosiveDynamicServer>();

		// The explosion settings come from the loaded ammo type's rocket config rather than from
		// the launcher, so the ammo determines the blast.
		var rocketConfig = data.Session.RootItem.GetComponent<ItemComponentAmmoConfig>(false).AmmoType.GetComponent<ItemComponentRocektConfig>(false);
		explosive.Configuration = rocketConfig.ExplosionConfig;
		// The shooter is recorded as the source of the explosion.
		explosive.SourceObject = data.Session.Handler.gameObject;

		var br = go.GetComponent<BasicRocket>();
		br.IgnoreHitsAgainst = data.Session.Handler.gameObject;
	}

	/// <summary>
	/// Applies one shot of recoil from the projectile settings' recoil profile to the session's
	/// rewind state.
	/// </summary>
	static void UpdateRecoil(EquipEventData data, CharacterAttackConfiguration attackConfig)
	{
		var recoilProfile = attackConfig.ProjectileSettings.RecoilProfile;
		if (recoilProfile != null)
		{
			data.Session.Handler.RefCache.Motor.State.SightedVelocity -= attackConfig.ProjectileSettings.RecoilProfile.SightedVelocityPunch;
			// The fluid entity time is scaled by 100 and truncated, so a time of 1.237 is passed
			// as 123.
			Vector2 recoilPitch = recoilProfile.GetRecoilAmount(data.Session.SightedAmountVariable.GetValue(), (int)(data.EntityTimeFluid * 100), (int)data.Session.RewindState.RecoilIndex);
			data.Session.RewindState.RecoilVelocity +=
				recoilPitch * recoilProfile.PropertyScale.x * data.Session.RecoilMultiplierVariable.GetOrDefault(1);
			// The recoil index advances by one per shot and saturates: with MaxRecoilIndex 5, an
			// index of 5 stays at 5.
			data.Session.RewindState.RecoilIndex = Mathf.Clamp(data.Session.RewindState.RecoilIndex + 1, 0, recoilProfile.MaxRecoilIndex);
		}
		else
		{
			// Without a recoil profile, the next shot starts from the beginning of the recoil
			// pattern.
			data.Session.RewindState.RecoilIndex = 0;
		}

		// The reset timer is cleared whether or not a profile exists.
		data.Session.RecoilResetTimer = 0;
	}
}
