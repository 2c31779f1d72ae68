/*
 * Applies a wheel radius to a vehicle slot. On the server it sets the radius of the slot's wheel
 * collider and enables it, and teardown disables that collider. On every other source it maps the
 * slot to a client wheel index, sets the visual radius on the grounded proxy, and recalculates
 * wheel positions. The session's SlotNumber links the gear slot to the wheel.
 */
using ParadoxNotion.Design;

[Name("Vehicles/Vehicle Wheel")]
public class ItemComponentVehicleWheel : ItemComponentBase
{
	public float Radius;

	public override ItemComponentBase Clone()
	{
		ItemComponentVehicleWheel clone = new ItemComponentVehicleWheel();
		clone.Radius = Radius;
		return clone;
	}

	public void CopyTo(ItemComponentVehicleWheel target)
	{
		ItemComponentVehicleWheel itemComponentVehicleWheel = target as ItemComponentVehicleWheel;
		if (itemComponentVehicleWheel == null)
		{
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentVehicleWheel");
		}
		else
		{
			itemComponentVehicleWheel.Radius = Radius;
		}
	}

	public override void Reset()
	{
		Radius = 0f;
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
		VehicleAttachmentManager vehicleAttachmentManager = session.Handler.RefCache.VehicleAttachmentManager;
		// Any source other than the server tick takes the client branch and returns before the
		// collider code.
		if (session.ExecutionSource != EEventExecutionSource.StandardTickServer)
		{
			// A result of -1 means the slot has no mapped wheel, and the method returns without
			// changes.
			int wheelIndexMap = vehicleAttachmentManager.GetWheelIndexMap(session.SlotNumber);
			if (wheelIndexMap == -1)
			{
				return;
			}
			VehiclePoweredGroundedProxy vehiclePoweredGroundedProxy = (VehiclePoweredGroundedProxy)vehicleAttachmentManager.VehicleClient;
			vehiclePoweredGroundedProxy.SetWheelRadius(wheelIndexMap, Radius);
			vehiclePoweredGroundedProxy.ForceRecalcWheelPositions();
			return;
		}
		// The server collider is found through IWheeledVehicle here, while TeardownGear uses
		// VehicleGroundedPoweredBase.
		IWheeledVehicle wheeledVehicle = session.Handler.RefCache.GetComponent<IWheeledVehicle>();
		CustomWheelCollider wheel = wheeledVehicle.GetWheel(session.SlotNumber);
		if (wheel != null)
		{
			// The collider gets 0.05 more than Radius. Example: Radius 0.4 gives a collider radius
			// of 0.45.
			wheel.Radius = Radius + 0.05f;
			wheel.SetEnabled(isEnabled: true);
		}
	}

	/// <summary>
	/// Only the server disables the collider. The client radius set in InitGear is not reverted
	/// here.
	/// </summary>
	public override void TeardownGear(GearSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			CustomWheelCollider wheel = session.Handler.RefCache.GetComponent<VehicleGroundedPoweredBase>().GetWheel(session.SlotNumber);
			if (wheel != null)
			{
				wheel.SetEnabled(isEnabled: false);
			}
		}
	}
}
