/*
 * Marked obsolete and holds no data: cloning makes a blank instance, and the reset, networking and
 * equip hooks are all empty, so the component adds only its "Show Beacon HUD" editor name to an
 * item.
 */
using System;
using ParadoxNotion.Design;
using UnityEngine;

[Name("Show Beacon HUD")]
[Obsolete]
public class ItemComponentBeaconDisplay : ItemComponentBase {

    public override ItemComponentBase Clone() {
        var newComp = new ItemComponentBeaconDisplay();
        return newComp;
    }

    /// <summary>
    /// Checks only the target's type, since there are no fields to copy.
    /// </summary>
    public void CopyTo(ItemComponentBeaconDisplay target) {
        var casted = target as ItemComponentBeaconDisplay;
        if (casted == null) {
            Debug.LogError("Mismatching type in overriden copy method ItemComponentBeaconDisplay");
            return;
        }
    }

    public override void Reset() {
    }

    public override void WriteFrequent(uLink.BitStream stream) {
    }

    public override void ReadFrequent(uLink.BitStream stream) {
    }

    public override void WriteFull(uLink.BitStream stream) {
    }

    public override void ReadFull(uLink.BitStream stream) {
    }

    public override void InitEquip(EquipSession session) {
    }

    public override void TeardownEquip(EquipSession session) {
    }
}
