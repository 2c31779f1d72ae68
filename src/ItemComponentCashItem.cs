/*
 * Gives an item a plain integer Value, 1 by default and 0 after Reset, with no network data and no
 * equip behaviour.
 */
using UnityEngine;

public class ItemComponentCashItem : ItemComponentBase {

    public int Value = 1;

    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentCashItem();
        newComp.Value = this.Value;
        return newComp;
    }

    /// <summary>
    /// Copies Value after checking the target's type; on a mismatch it only logs.
    /// </summary>
    public void CopyTo(ItemComponentCashItem target) {
        var casted = target as ItemComponentCashItem;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentCashItem");
            return;
        }
        casted.Value = this.Value;
    }

    public override void Reset() {
        this.Value = 0;
    }

    public override void WriteFrequent(uLink.BitStream stream) {

    }

    public override void ReadFrequent(uLink.BitStream stream) {

    }

    public override void WriteFull(uLink.BitStream stream) {

    }

    public override void ReadFull(uLink.BitStream stream) {

    }
}
