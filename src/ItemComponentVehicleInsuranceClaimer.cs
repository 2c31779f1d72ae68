/*
 * Holds a localization key naming a vehicle type for an insurance-claim item and asks for the
 * VehicleInsurance tooltip panel. It has no equip or gear behavior. The key is never written to
 * the network, so each side reads it from the item's data.
 */
using ParadoxNotion.Design;

public class ItemComponentVehicleInsuranceClaimer : ItemComponentBase
{
	[LocalizationKey]
	public string VehicleType;

	public override ItemComponentBase Clone()
	{
		ItemComponentVehicleInsuranceClaimer clone = new ItemComponentVehicleInsuranceClaimer();
		clone.VehicleType = VehicleType;
		return clone;
	}

	public void CopyTo(ItemComponentVehicleInsuranceClaimer target)
	{
		ItemComponentVehicleInsuranceClaimer itemComponentVehicleInsuranceClaimer = target as ItemComponentVehicleInsuranceClaimer;
		if (itemComponentVehicleInsuranceClaimer == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleInsuranceClaimer");
		}
		else
		{
			// The key is passed through TryClone, whereas Clone assigns the same reference.
			itemComponentVehicleInsuranceClaimer.VehicleType = VehicleType.TryClone();
		}
	}

	public override void Reset()
	{
		VehicleType = null;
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

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.VehicleInsurance;
	}
}
