/*
 * Installs a weapon's projectile settings and fire sound into the character's attack configuration
 * on equip and clears them on unequip. On non-proxy ticks it also joins the session's
 * post-simulated components, so every simulated tick counts up a recoil reset timer and, once that
 * timer is full, lowers the recoil index. Each tick it also springs the recoil amount back towards
 * zero, recomputes inaccuracy from the recoil profile, and pushes recoil amount and index into the
 * attack configuration. Recoil state lives in the session's RewindState, so replay ticks skip the
 * update.
 */
using System;
using System.Linq;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Serializable]
[ParadoxNotion.Design.Name("Weapons/Projectile Attack Configuration")]
public class ItemComponentProjectileAttackConfiguration : ItemComponentBase, IItemComponentPostSimulated
{
    public CharacterAttackProjectileCastSettings Settings;
    /// <summary>
    /// Amount removed from RecoilIndex on each tick once the reset timer is full; the index never
    /// drops below zero.
    /// </summary>
    public int RecoilRecoveryRate = 1;
    public int HorizontalDriftRecoveryRate = 1;
    /// <summary>
    /// Number of post-simulated ticks that must pass before recoil recovery starts.
    /// </summary>
    public int RecoilResetTimerLength = 3;

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentProjectileAttackConfiguration();
        item.Settings = this.Settings;
        item.RecoilRecoveryRate = this.RecoilRecoveryRate;
        item.HorizontalDriftRecoveryRate = this.HorizontalDriftRecoveryRate;
        item.RecoilResetTimerLength = this.RecoilResetTimerLength;
        return item;
    }

    public void CopyTo(ItemComponentProjectileAttackConfiguration target)
    {
        var mathcingTarget = target as ItemComponentProjectileAttackConfiguration;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentProjectileAttackConfiguration");
            return;
        }
        mathcingTarget.Settings = this.Settings.TryClone();
        mathcingTarget.RecoilRecoveryRate = this.RecoilRecoveryRate;
        mathcingTarget.HorizontalDriftRecoveryRate = this.HorizontalDriftRecoveryRate;
        mathcingTarget.RecoilResetTimerLength = this.RecoilResetTimerLength;
    }

    public override void Reset()
    {
        Settings = null;
        RecoilRecoveryRate = 0;
        HorizontalDriftRecoveryRate = 0;
        RecoilResetTimerLength = 0;
    }

    public override void WriteFrequent(BitStream stream)
    {

    }

    public override void ReadFrequent(BitStream stream)
    {

    }

    public override void WriteFull(BitStream stream)
    {

    }

    public override void ReadFull(BitStream stream)
    {

    }

    public override void InitEquip(EquipSession session)
    {
        session.Handler.RefCache.AttackConfiguration.ProjectileSettings = this.Settings;
        // Any other component that sets FireSound in its own InitEquip, such as the suppressor,
        // competes with this line, and whichever runs later wins.
        session.Handler.RefCache.AttackConfiguration.FireSound = this.Settings.FireSound;

        //Reset the recoil values if any left over
        session.RecoilResetTimer = 0;
        // Zeroing both the timer and the index makes a newly equipped weapon start with no
        // leftover recoil from the previous one.
        session.Handler.RewindState.RecoilIndex = 0;

        // Proxy ticks are left out, so only the owning client and the server run the recoil
        // simulation.
        if (session.ExecutionSource != EEventExecutionSource.StandardTickProxy)
        {
            session.PostSimulatedComponents.Add(this);
        }
    }

    public override void TeardownEquip(EquipSession session)
    {
        session.Handler.RefCache.AttackConfiguration.ProjectileSettings = null;
        // Clearing the recoil data and inaccuracy keeps the next weapon from inheriting this one's
        // recoil feedback.
        session.Handler.RefCache.AttackConfiguration.SetRecoilData(0f, 0f, 0f);
        session.RewindState.Inaccuracy = 0f;
    }

    public void PostSimulateEquip(float delta, ref InputControls input, EquipSession session)
    {
        // Replay ticks return early; RecoilIndex and the spring values are not advanced again
        // while RewindState is being replayed.
        if (session.ExecutionSource == EEventExecutionSource.ReplayTickClient)
        {
            return;
        }

        // The timer is capped at RecoilResetTimerLength; with a length of 3, recovery starts on
        // the third tick, and at rate 1 an index of 5 then drops to 4, 3 and so on, down to 0.
        session.RecoilResetTimer = System.Math.Min(session.RecoilResetTimer + 1, RecoilResetTimerLength);
        if (session.RecoilResetTimer >= RecoilResetTimerLength)
        {
            session.RewindState.RecoilIndex = System.Math.Max(0, session.RewindState.RecoilIndex - RecoilRecoveryRate);
        }

        RecoilProfile recoilProfile = session.Handler.RefCache.AttackConfiguration.ProjectileSettings.RecoilProfile;
        if (recoilProfile != null)
        {
            // The spring runs only while amount or velocity is above a small squared threshold, so
            // a settled weapon skips the RK4 step.
            if (session.RewindState.RecoilAmount.sqrMagnitude > 0.001f || session.RewindState.RecoilVelocity.sqrMagnitude > 0.001f)
            {
                // Pulls the recoil amount towards zero; RK4Spring updates the amount and velocity
                // in place through the ref parameters.
                recoilProfile.SimRecoilSpring.RK4Spring(Vector2.zero, ref session.RewindState.RecoilAmount, ref session.RewindState.RecoilVelocity, delta);
            }
            // Multipliers fall back to 1 when their variables are unset, which leaves inaccuracy
            // unscaled.
            session.RewindState.Inaccuracy = recoilProfile.CalculateInacuracy(session.RewindState.RecoilIndex, session.Handler.RefCache.Motor.State, session.MovementAccuracyMultiplierVariable.GetOrDefault(1f), session.HipfireAccuracyMultiplierVariable.GetOrDefault(1f));
        }
        else
        {
            // With no recoil profile the weapon has no inaccuracy, though the recoil data below is
            // still pushed.
            session.RewindState.Inaccuracy = 0f;
        }
        session.Handler.RefCache.AttackConfiguration.SetRecoilData(session.RewindState.RecoilAmount.x, session.RewindState.RecoilAmount.y, session.RewindState.RecoilIndex);
    }

    public override EToolTipPanel? GetTooltipPanel()
    {
        return EToolTipPanel.AttackEffects;
    }
}
