/*
 * Shows a vehicle attachment, chosen by Key, while this item is fitted as gear, and hides it again
 * on teardown. Unlike the other vehicle parts, neither method checks the session source, so
 * visibility changes on every tick type that fits the gear. The key is the only data, and it is
 * not sent over the network.
 */
using ParadoxNotion.Design;

[Name("Vehicles/Keyed Attachment")]
public class ItemComponentVehicleKeyedAttachment : ItemComponentBase
{
	public KeyObject Key;

	public override ItemComponentBase Clone()
	{
		ItemComponentVehicleKeyedAttachment clone = new ItemComponentVehicleKeyedAttachment();
		clone.Key = Key;
		return clone;
	}

	public void CopyTo(ItemComponentVehicleKeyedAttachment target)
	{
		ItemComponentVehicleKeyedAttachment itemComponentVehicleKeyedAttachment = target as ItemComponentVehicleKeyedAttachment;
		if (itemComponentVehicleKeyedAttachment == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleKeyedAttachment");
		}
		else
		{
			itemComponentVehicleKeyedAttachment.Key = Key.TryClone();
		}
	}

	public override void Reset()
	{
		Key = null;
	}

	public override void WriteFrequent(uLink.BitStream stream)
	{
	}

	public override void ReadFrequent(uLink.BitStream stream)
	{
	}

	public override void WriteFull(uLink.BitStream stream)
	{
	}

	public override void ReadFull(uLink.BitStream stream)
	{
	}

	/// <summary>
	/// The same Key is used in both calls, so changing it while the gear is fitted leaves the
	/// original attachment visible.
	/// </summary>
	public override void InitGear(GearSession session)
	{
		session.Handler.RefCache.VehicleAttachmentManager.SetAttachmentVisible(Key, visible: true);
	}

	public override void TeardownGear(GearSession session)
	{
		session.Handler.RefCache.VehicleAttachmentManager.SetAttachmentVisible(Key, visible: false);
	}
}
