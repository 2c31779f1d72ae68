/*
 * Replaces the weapon's fire sound with the suppressor's sound while it is equipped, and adds
 * nothing to the network data. There is no teardown, so the sound remains until something else
 * sets FireSound.
 */
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[ParadoxNotion.Design.Name("Weapons/Attachments/Suppressor")]
public class ItemComponentSupressor : ItemComponentBase
{
    /// <summary>
    /// Shared by Clone; CopyTo gives the target the result of TryClone instead.
    /// </summary>
    public ImpulseSoundConfig FireSound;

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentSupressor();
        item.FireSound = this.FireSound;
        return item;
    }

    public void CopyTo(ItemComponentSupressor target)
    {
        var mathcingTarget = target as ItemComponentSupressor;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentSupressor");
            return;
        }
        mathcingTarget.FireSound = this.FireSound.TryClone();
    }

    public override void Reset()
    {
        FireSound = null;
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
        // The projectile configuration also sets FireSound in its InitEquip, so the suppressor's
        // sound holds only if this call runs after that one.
        session.Handler.RefCache.AttackConfiguration.FireSound = FireSound;
    }
}
