/*
 * Gives a vehicle a gearbox and its list of gears while this item is fitted as gear. On a server
 * tick, the handler's IVehiclePowered gets the gearbox flag and the gears. On a client tick, the
 * handler's IVehicleProxy, if there is one, gets only the flag. Teardown mirrors both paths but
 * does not touch the gears.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;

[Name("Vehicles/Gearbox")]
public class ItemComponentVehicleGearbox : ItemComponentBase
{
	[AllowDerived]
	public List<GearCache> Gears = new List<GearCache>();

	public override ItemComponentBase Clone()
	{
		ItemComponentVehicleGearbox clone = new ItemComponentVehicleGearbox();
		// Clone shares the gear entries with the source, while CopyTo passes each through
		// TryClone.
		clone.Gears.Clear();
		for (int i = 0; i < Gears.Count; i++)
		{
			clone.Gears.Add(Gears[i]);
		}
		return clone;
	}

	public void CopyTo(ItemComponentVehicleGearbox target)
	{
		ItemComponentVehicleGearbox itemComponentVehicleGearbox = target as ItemComponentVehicleGearbox;
		if (itemComponentVehicleGearbox == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleGearbox");
			return;
		}
		itemComponentVehicleGearbox.Gears.Clear();
		for (int i = 0; i < Gears.Count; i++)
		{
			itemComponentVehicleGearbox.Gears.Add(Gears[i].TryClone());
		}
	}

	public override void Reset()
	{
		if (Gears != null)
		{
			Gears.Clear();
		}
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

	public override void InitGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			IVehiclePowered poweredVehicle = session.Handler.GetComponent<IVehiclePowered>();
			poweredVehicle.SetHasGearbox(state: true);
			// Passes this component's own list object, not a new list.
			poweredVehicle.SetGears(Gears);
		}
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			// The proxy may be absent on the client, so the null check skips it. The server path
			// has no such check.
			IVehicleProxy vehicleProxy = session.Handler.GetComponent<IVehicleProxy>();
			if (vehicleProxy != null)
			{
				vehicleProxy.SetHasGearbox(value: true);
			}
		}
	}

	/// <summary>
	/// Only the flag is cleared here. The gears set during InitGear are not reset by this call.
	/// </summary>
	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasGearbox(state: false);
		}
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			IVehicleProxy vehicleProxy = session.Handler.GetComponent<IVehicleProxy>();
			if (vehicleProxy != null)
			{
				vehicleProxy.SetHasGearbox(value: false);
			}
		}
	}
}
