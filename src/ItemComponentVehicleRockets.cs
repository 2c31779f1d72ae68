/*
 * Tells a vehicle that it has rockets while this item is fitted as gear. Both steps run only on
 * server-tick sessions and call SetHasRockets on the handler's IVehiclePowered component. No
 * client-side work is done, and the component carries no data.
 */
using ParadoxNotion.Design;

[Name("Vehicles/Vehicle Rockets")]
public class ItemComponentVehicleRockets : ItemComponentBase
{
	public override ItemComponentBase Clone()
	{
		return new ItemComponentVehicleRockets();
	}

	public void CopyTo(ItemComponentVehicleRockets target)
	{
		ItemComponentVehicleRockets itemComponentVehicleRockets = target as ItemComponentVehicleRockets;
		if (itemComponentVehicleRockets == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleRockets");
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
	/// The flag is set here and cleared on teardown under the same server-tick check, so the two
	/// always pair up on one side.
	/// </summary>
	public override void InitGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasRockets(state: true);
		}
	}

	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.GetComponent<IVehiclePowered>().SetHasRockets(state: false);
		}
	}
}
