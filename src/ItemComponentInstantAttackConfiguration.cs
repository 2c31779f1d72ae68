/*
 * Holds a weapon's instant attack settings and primary fluid effect key, and installs them on the
 * wielder's attack configuration while the weapon is equipped. InitEquip writes both values into
 * the handler's reference cache. TeardownEquip clears only the instant settings, so PrimaryType
 * keeps its last value until another equip replaces it. The tooltip always shows the attack
 * effects panel, and the stream methods carry no data.
 */
using UnityEngine;
using ParadoxNotion.Design;
using uLink;


[Name("Weapons/Instant Attack Configuration"), System.Serializable]
public class ItemComponentInstantAttackConfiguration : ItemComponentBase
{
    public CharacterAttackInstantSettings Settings;
    public EntityFluidEffectKey PrimaryType;

    public ItemComponentInstantAttackConfiguration()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentInstantAttackConfiguration clone = new ItemComponentInstantAttackConfiguration();
        // Clone shares both references, while CopyTo gives the target TryClone copies of both.
        clone.Settings = Settings;
        clone.PrimaryType = PrimaryType;
        return clone;
    }

    public void CopyTo(ItemComponentInstantAttackConfiguration target)
    {
        var derived = target as ItemComponentInstantAttackConfiguration;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentInstantAttackConfiguration");
            return;
        }

        derived.Settings = this.Settings.TryClone();
        derived.PrimaryType = this.PrimaryType.TryClone();
    }

    public override void Reset()
    {
        Settings = null;
        PrimaryType = null;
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
        // Reaches the attack configuration through the session's handler and its reference cache.
        session.Handler.RefCache.AttackConfiguration.InstantAttackSettings = Settings;
        session.Handler.RefCache.AttackConfiguration.PrimaryType = PrimaryType;
    }

    public override void TeardownEquip(EquipSession session)
    {
        // PrimaryType is left as it is here; only the instant settings are removed.
        session.Handler.RefCache.AttackConfiguration.InstantAttackSettings = null;
    }

    public override EToolTipPanel? GetTooltipPanel()
    {
        return new EToolTipPanel?(EToolTipPanel.AttackEffects);
    }
}
