/*
 * Turns a scope attachment into forced first-person view while the weapon is sighted in past the
 * crosshair profile's threshold. It joins the session's post-simulated components on non-proxy
 * ticks and re-evaluates the flag every tick. On client ticks it also activates the scoped
 * crosshair on equip and deactivates it on unequip, and teardown clears the forced view.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[ParadoxNotion.Design.Name("Weapon Attachments/Scope")]
public class ItemComponentScope : ItemComponentBase, IItemComponentPostSimulated
{
    public CrosshairProfileScoped CrosshairProfile;

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentScope();
        item.CrosshairProfile = this.CrosshairProfile;
        return item;
    }

    public void CopyTo(ItemComponentScope target)
    {
        var mathcingTarget = target as ItemComponentScope;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentScope");
            return;
        }
        mathcingTarget.CrosshairProfile = this.CrosshairProfile.TryClone();
    }

    public override void Reset()
    {
        this.CrosshairProfile = null;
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
        // Proxies neither join the post-simulated components nor touch RewindState or the
        // crosshair; teardown skips them the same way.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickProxy)
        {
            return;
        }

        // Registering here is what makes PostSimulateEquip run each tick for this session.
        session.PostSimulatedComponents.Add(this);

        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            // Only the local client shows the crosshair; this line throws if CrosshairProfile is
            // unset.
            CrosshairProfile.Activate();
        }
    }

    public void PostSimulateEquip(float delta, ref InputControls input, EquipSession session)
    {
        // With a threshold of 0.9, a sighted amount of 0.95 forces first person, and dropping back
        // to 0.8 on a later tick releases it.
        session.RewindState.IsForceFirstPerson = session.SightedAmountVariable.GetValue() >= CrosshairProfile.SightedThreshold;
    }

    public override void TeardownEquip(EquipSession session)
    {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickProxy)
        {
            return;
        }

        // Cleared on teardown so unequipping while sighted does not leave the view locked in first
        // person.
        session.RewindState.IsForceFirstPerson = false;

        if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
        {
            CrosshairProfile.DeActivate();
        }
    }
}
