/*
 * Per-item runtime state for the impact tether: the tether waiting for its second connection, and
 * whether the item is equipped. InitEquip sets the flag, and TeardownEquip clears both the flag
 * and the pending tether. ItemComponentImpactEffectTether checks the flag before adding a tether
 * and keeps its half-built tether here between impacts. Because this TeardownEquip nulls
 * TetherObject, the tether component's own teardown destroys a half-built tether only if it runs
 * before this one.
 */
using UnityEngine;
using ParadoxNotion.Design;
using uLink;


[System.Serializable, Name("Internal/Impact Effect Tether Storage")]
public class ItemComponentImpactEffectTetherStorage : ItemComponentBase
{
    /// <summary>
    /// Null while no tether is waiting for a second connection.
    /// </summary>
    public PhysicsTether TetherObject;
    /// <summary>
    /// Gates AddTether, which ignores impacts while this is false.
    /// </summary>
    public bool IsEquipped;

    public ItemComponentImpactEffectTetherStorage()
    {
    }

    public override ItemComponentBase Clone()
    {
        ItemComponentImpactEffectTetherStorage clone = new ItemComponentImpactEffectTetherStorage();
        clone.TetherObject = TetherObject;
        clone.IsEquipped = IsEquipped;
        return clone;
    }

    public void CopyTo(ItemComponentImpactEffectTetherStorage target)
    {
        var derived = target as ItemComponentImpactEffectTetherStorage;
        if (derived == null)
        {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentImpactEffectTetherStorage");
            return;
        }

        derived.TetherObject = this.TetherObject.TryClone();
        derived.IsEquipped = this.IsEquipped;
    }

    public override void Reset()
    {
        TetherObject = null;
        IsEquipped = false;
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
        base.InitEquip(session);
        // The base setup runs first, then the flag opens tethering for impacts.
        IsEquipped = true;
    }

    public override void TeardownEquip(EquipSession session)
    {
        base.TeardownEquip(session);
        IsEquipped = false;
        TetherObject = null;
    }
}
