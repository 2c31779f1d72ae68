/*
 * Fires bow projectiles scaled by how far the string was drawn, applies recoil and spends ammo.
 * HandleEvent reads ProjectileCount and DrawbackAmount from the session blackboard, fires through
 * the attack configuration, updates the rewind recoil state, and then resets the draw amount and
 * the recoil timer. Item consumption and wear run only on the standard server tick. OnWarmEvent
 * prepares the projectile on every execution source except the standard server tick.
 */
using NodeCanvas.Framework;
using UnityEngine;
using Variable = NodeCanvas.Framework.Variable;

[SDKScript]
public class CharacterAttackProjectileBowEventHandler : EquipEventHandlerBase
{
    public override void HandleEvent(EquipEventData data)
    {
        var attackConfig = data.Session.Handler.RefCache.AttackConfiguration;

        // Neither kind of replay fires, recoils or spends ammo.
        if (data.Session.ExecutionSource != EEventExecutionSource.ReplayTickClient && data.Session.ExecutionSource != EEventExecutionSource.ReplayTicksIndependent)
        {
            var projCountVar = data.Session.Blackboard.GetVariable<int>("ProjectileCount");
            // Defaults to one arrow when the blackboard has no ProjectileCount variable.
            var projectileCount = 1;

            if (projCountVar != null)
            {
                projectileCount = projCountVar.GetValue();
            }

            // DrawbackAmount is dereferenced without a check, so it must exist; its value becomes
            // the projectile power scale.
            var drawVar = data.Session.Blackboard.GetVariable<float>("DrawbackAmount");

            attackConfig.ProjectilePowerScale = drawVar.value;

            attackConfig.FireProjectile(data, projectileCount);

            var recoilProfile = attackConfig.ProjectileSettings.RecoilProfile;

            if (recoilProfile != null)
            {
                data.Session.Handler.RefCache.Motor.State.SightedVelocity -= attackConfig.ProjectileSettings.RecoilProfile.SightedVelocityPunch;

                // Time is passed in truncated hundredths, e.g. an EntityTimeFluid of 1.257 becomes
                // 125.
                var panRecoil = recoilProfile.GetRecoilAmount(
                    data.Session.SightedAmountVariable.GetValue(),
                    (int)(data.EntityTimeFluid * 100),
                    (int)data.Session.RewindState.RecoilIndex);

                data.Session.RewindState.RecoilVelocity += panRecoil*recoilProfile.PropertyScale.x;

                // Each shot advances the recoil pattern by one step, held at MaxRecoilIndex;
                // without a profile the pattern restarts at zero.
                data.Session.RewindState.RecoilIndex = Mathf.Clamp(data.Session.RewindState.RecoilIndex + 1, 0, recoilProfile.MaxRecoilIndex);
            }
            else
            {
                data.Session.RewindState.RecoilIndex = 0;
            }

            if (data.Session.StorageAmmoCountVariable != null)
            {
                // The local ammo counter is floored at zero.
                data.Session.StorageAmmoCountVariable.value = Mathf.Max(0, data.Session.StorageAmmoCountVariable.value - 1);
            }

            if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
            {
                var ammoStorage = data.Session.AmmoStorage;
                data.Session.Handler.RefCache.Storage.ConsumeItem(ammoStorage.AmmoConfig.AmmoType, 1);

                if (data.Session.Durability != null)
                {
                    data.Session.Durability.TriggerWear(data.Session.RootItem, 1);
                }
            }

            // Clearing the draw means the next shot starts from no drawback.
            drawVar.value = 0.0f;
            data.Session.RecoilResetTimer = 0;
        }
    }

    public override void OnWarmEvent(EquipEventData data)
    {
        if (data.Session.ExecutionSource != EEventExecutionSource.StandardTickServer)
        {
            var attackConfig = data.Session.Handler.RefCache.AttackConfiguration;
            attackConfig.WarmProjectile(data);
        }
    }
}
