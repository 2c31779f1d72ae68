/*
 * Attaches a prefab to the character's bone while the item sits in a storage slot whose configured
 * key equals SlotKey, and removes it again on gear teardown. Both hooks skip server ticks, so the
 * attachment exists only for client-side visuals. The bone comes from the slot config's
 * BoneIndexOverride, while the position, rotation and scale offsets come from this component.
 */
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

public class ItemComponentPrefabAttachmentOnSlot : ItemComponentBase
{
    public GameObject Prefab;
    public KeyObject SlotKey;
    public Vector3 OffsetPosition;
    public Vector3 OffsetRotation;
    /// <summary>
    /// Defaults to one so the prefab keeps its own scale; Reset sets it to zero, which would
    /// collapse an attachment to nothing until the field is set again.
    /// </summary>
    public Vector3 MultiplyScale = Vector3.one;

    public override ItemComponentBase Clone()
    {
        var item = new ItemComponentPrefabAttachmentOnSlot();
        item.Prefab = this.Prefab;
        item.SlotKey = this.SlotKey;
        item.OffsetPosition = this.OffsetPosition;
        item.OffsetRotation = this.OffsetRotation;
        item.MultiplyScale = this.MultiplyScale;
        return item;
    }

    public void CopyTo(ItemComponentPrefabAttachmentOnSlot target)
    {
        var mathcingTarget = target as ItemComponentPrefabAttachmentOnSlot;
        if (mathcingTarget == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentPrefabAttachmentOnSlot");
            return;
        }
        // Prefab and SlotKey go through TryClone here, while Clone shares both references.
        mathcingTarget.Prefab = this.Prefab.TryClone();
        mathcingTarget.SlotKey = this.SlotKey.TryClone();
        mathcingTarget.OffsetPosition = this.OffsetPosition;
        mathcingTarget.OffsetRotation = this.OffsetRotation;
        mathcingTarget.MultiplyScale = this.MultiplyScale;
    }

    public override void Reset()
    {
        Prefab = null;
        SlotKey = null;
        OffsetPosition = new Vector3();
        OffsetRotation = new Vector3();
        MultiplyScale = new Vector3();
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

    public override void InitGear(GearSession session)
    {
        // Server ticks return early so only client and proxy ticks create visual attachments.
        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
        {
            return;
        }

        StorageSlotConfig slotConf = session.Handler.RefCache.Storage.GetSlotConf(session.SlotNumber);
        // The slot key is compared by reference, so a cloned key that is a different object would
        // not match and nothing would attach.
        if (slotConf != null && slotConf.SlotKey == this.SlotKey)
        {
            // The same Prefab and BoneIndexOverride pair must be passed to RemovePrefab in
            // TeardownGear to remove this instance.
            session.Handler.RefCache.PrefabAttachmentManager.InstantiatePrefab(this.Prefab, slotConf.BoneIndexOverride, this.OffsetPosition, this.OffsetRotation, this.MultiplyScale);
        }
    }
    public override void TeardownGear(GearSession session)
    {
        if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
        {
            return;
        }

        // Teardown repeats the lookup and key check from InitGear, so the remove call is made only
        // for slots that passed the same check on init.
        StorageSlotConfig slotConf = session.Handler.RefCache.Storage.GetSlotConf(session.SlotNumber);
        if (slotConf != null && slotConf.SlotKey == this.SlotKey)
        {
            session.Handler.RefCache.PrefabAttachmentManager.RemovePrefab(this.Prefab, slotConf.BoneIndexOverride);
        }
    }
}
