/*
 * Tells a vehicle that it has a tail rotor while this item is fitted as gear. On a server tick,
 * the flag goes to the handler's IVehiclePowered. On a client tick, it goes to the handler's
 * IVehicleProxy when one exists. Teardown clears the flag on the same paths. The component carries
 * no data.
 */
using ParadoxNotion.Design;

[Name("Vehicles/Vehicle Tail Rotor")]
public class ItemComponentVehicleTailRotor : ItemComponentBase
{
	public override ItemComponentBase Clone()
	{
		return new ItemComponentVehicleTailRotor();
	}

	public void CopyTo(ItemComponentVehicleTailRotor target)
	{
		ItemComponentVehicleTailRotor itemComponentVehicleTailRotor = target as ItemComponentVehicleTailRotor;
		if (itemComponentVehicleTailRotor == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleTailRotor");
		}
	}

	public override void Reset()
	{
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
	/// The two source checks are separate ifs, but a session has one source, so at most one branch
	/// runs.
	/// </summary>
	public override void InitGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasTailRotor(state: true);
		}
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			// The proxy is optional on the client, so a missing proxy skips the update. The server
			// path does not check for null.
			IVehicleProxy vehicleProxy = session.Handler.GetComponent<IVehicleProxy>();
			if (vehicleProxy != null)
			{
				vehicleProxy.SetHasTailRotor(value: true);
			}
		}
	}

	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasTailRotor(state: false);
		}
		// Mirrors InitGear so the client proxy's flag is cleared when the gear is removed.
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			IVehicleProxy vehicleProxy = session.Handler.GetComponent<IVehicleProxy>();
			if (vehicleProxy != null)
			{
				vehicleProxy.SetHasTailRotor(value: false);
			}
		}
	}
}
