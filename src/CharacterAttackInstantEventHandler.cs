/*
 * Fires an instant attack through the session's attack configuration, stores the impact result on
 * the blackboard, and applies durability wear when something was hit.
 */
using NodeCanvas.Framework;
using UnityEngine;
using Variable = NodeCanvas.Framework.Variable;

[SDKScript]
public class CharacterAttackInstantEventHandler : EquipEventHandlerBase
{
    public string ResultBlackboardTarget;
    public CharacterAttackInstantSettings Override;

    public override void HandleEvent(EquipEventData data)
    {
        // Client replays skip the attack entirely, so they write no result and apply no wear.
        if (data.Session.ExecutionSource == EEventExecutionSource.ReplayTickClient)
        {
            return;
        }

        CharacterAttackInstantSettings prevSettings = null;

        // The override replaces the shared InstantAttackSettings for this shot only and is put
        // back after firing, so later attacks see the original settings.
        if (Override != null)
        {
            prevSettings = data.Session.Handler.RefCache.AttackConfiguration.InstantAttackSettings;
            data.Session.Handler.RefCache.AttackConfiguration.InstantAttackSettings = Override;
        }

        var impactData = data.Session.Handler.RefCache.AttackConfiguration.FireInstant(data);

        data.Session.Blackboard.SetValue(ResultBlackboardTarget, impactData.ImpactResponse);

        if (data.Session.Durability != null && impactData.HitSomething)
        {
            // Wear is 2 when the impact response is Invalid and 1 otherwise.
            data.Session.Durability.TriggerWear(
                data.Session.RootItem,
                impactData.ImpactResponse == ECastImpactResult.Invalid ? 2 : 1);
        }

        if (Override != null)
        {
            data.Session.Handler.RefCache.AttackConfiguration.InstantAttackSettings = prevSettings;
        }
    }
}
