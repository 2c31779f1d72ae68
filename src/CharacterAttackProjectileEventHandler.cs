/*
 * Fires gun-style projectiles, triggers the muzzle flash, applies recoil and decrements the
 * weapon's ammo counter. Which steps run depends on the execution source: client replays only
 * decrement ammo, the server skips the muzzle flash, and independent replays show the flash
 * without firing. UpdateRecoil follows the same recoil steps as the bow handler but adds a
 * multiplier from RecoilMultiplierVariable.
 */
using NodeCanvas.Framework;
using UnityEngine;
using Variable = NodeCanvas.Framework.Variable;

[SDKScript]
public class CharacterAttackProjectileEventHandler : EquipEventHandlerBase
{
    /// <summary>
    /// When set, the projectile count is read from the ProjectileCount blackboard variable.
    /// </summary>
    public bool MultiProjectile;

    public override void HandleEvent(EquipEventData data)
    {
        if (data.Session.ExecutionSource != EEventExecutionSource.ReplayTickClient)
        {
            if (data.Session.ExecutionSource != EEventExecutionSource.StandardTickServer)
            {
                data.Session.Handler.RefCache.RenderManager.AnimationInputs.TriggerMuzzleFlash();
            }

            if (data.Session.ExecutionSource != EEventExecutionSource.ReplayTicksIndependent)
            {
                var projCount = 1;

                if (MultiProjectile)
                {
                    var projCountVar = data.Session.Blackboard.GetVariable<int>("ProjectileCount");

                    if (projCountVar == null)
                    {
                        // After this error, one projectile is still fired.
                        Debug.LogError("MultiProjectile set on fire event without ProjectileCount blackboard var");
                    }
                    else
                    {
                        projCount = projCountVar.GetValue();
                    }
                }

                var attackConfig = data.Session.Handler.RefCache.AttackConfiguration;
                // The power scale is reset to full on every shot because it lives on the shared
                // configuration, which the bow handler sets from its draw amount.
                attackConfig.ProjectilePowerScale = 1.0f;

                attackConfig.FireProjectile(data, projCount);

                UpdateRecoil(data, attackConfig);
            }
        }

        // This runs for every execution source, including client replays, and has no lower bound.
        if (data.Session.WeaponAmmoCountVariable != null)
        {
            data.Session.WeaponAmmoCountVariable.value -= 1;
        }
    }

    private static void UpdateRecoil(EquipEventData data, CharacterAttackConfiguration attackConfig)
    {
        var recoilProfile = attackConfig.ProjectileSettings.RecoilProfile;

        if (recoilProfile != null)
        {
            data.Session.Handler.RefCache.Motor.State.SightedVelocity -= attackConfig.ProjectileSettings.RecoilProfile.SightedVelocityPunch;

            var panRecoil = recoilProfile.GetRecoilAmount(
                data.Session.SightedAmountVariable.GetValue(),
                (int) (data.EntityTimeFluid * 100),
                (int) data.Session.RewindState.RecoilIndex);

            // GetOrDefault(1) leaves recoil unscaled when there is no multiplier; e.g. panRecoil
            // 2, PropertyScale.x 0.5 and the default multiplier add 1 to RecoilVelocity.
            data.Session.RewindState.RecoilVelocity += panRecoil*recoilProfile.PropertyScale.x*data.Session.RecoilMultiplierVariable.GetOrDefault(1);
            data.Session.RewindState.RecoilIndex = Mathf.Clamp(data.Session.RewindState.RecoilIndex + 1, 0, recoilProfile.MaxRecoilIndex);
        }
        else
        {
            data.Session.RewindState.RecoilIndex = 0;
        }

        data.Session.RecoilResetTimer = 0;
    }

    /// <summary>
    /// As with the bow, every source except the standard server tick prepares the projectile.
    /// </summary>
    public override void OnWarmEvent(EquipEventData data)
    {
        if (data.Session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            var attackConfig = data.Session.Handler.RefCache.AttackConfiguration;
            attackConfig.WarmProjectile(data);
        }
    }
}
