/*
 * Tells a vehicle that it has an engine while this item is fitted as gear. Both steps act only on
 * server-tick sessions and call the IVehiclePowered component on the session handler. Client ticks
 * do nothing here, and the component carries no data.
 */
using ParadoxNotion.Design;

[Name("Vehicles/Vehicle Engine")]
public class ItemComponentVehicleEngine : ItemComponentBase
{
	public override ItemComponentBase Clone()
	{
		return new ItemComponentVehicleEngine();
	}

	public void CopyTo(ItemComponentVehicleEngine target)
	{
		ItemComponentVehicleEngine itemComponentVehicleEngine = target as ItemComponentVehicleEngine;
		if (itemComponentVehicleEngine == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleEngine");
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
	/// Setup and teardown check the same session source, so the engine flag is set and cleared on
	/// the same side.
	/// </summary>
	public override void InitGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasEngine(state: true);
		}
	}

	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasEngine(state: false);
		}
	}
}
