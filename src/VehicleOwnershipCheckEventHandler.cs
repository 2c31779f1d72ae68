/// <summary>
/// Equip-event handler that always sets VehicleChecked, then finds the first owned vehicle whose
/// type matches the blackboard's VehicleType and sets VehicleFound if that vehicle is dead. The
/// server reads the claims for the network owner's identity, while client ticks read the
/// client-side list of owned vehicles. VehicleFound is never set to false here, so it keeps any
/// earlier value.
/// </summary>
[SDKScript]
public class VehicleOwnershipCheckEventHandler : EquipEventHandlerBase
{
	public override void HandleEvent(EquipEventData data)
	{
		var vehicleType = data.Session.Blackboard.GetValue<string>("VehicleType");
		data.Session.Blackboard.SetValue("VehicleChecked", true);

		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			var identity = GameManager.Instance.GetIdentity(data.Session.Handler.networkView.Owner);
			var claims = VehicleOwnershipManager.Instance.GetClaims(identity);
			if (claims == null)
			{
				// With no claims, the check ends and VehicleFound is left untouched.
				return;
			}

			for (int i = 0; i < claims.Count; i++)
			{
				// Only the first matching vehicle decides the result: if it is alive, the search
				// stops even when a later vehicle of the same type is dead.
				if (claims[i] != null && claims[i].VehicleType == vehicleType)
				{
					if (claims[i].StatManager.Dead)
					{
						data.Session.Blackboard.SetValue("VehicleFound", true);
					}

					return;
				}
			}
		}
		else if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickClient ||
				 data.Session.ExecutionSource == EEventExecutionSource.ReplayTickClient)
		{
			var ownedByVehicle = VehicleOwnershipManagerClient.Instance.GetOwnedVehicles();
			foreach (var kvp in ownedByVehicle)
			{
				if (kvp.Value.TypeKey == vehicleType)
				{
					if (kvp.Value.Dead)
					{
						data.Session.Blackboard.SetValue("VehicleFound", true);
					}

					return;
				}
			}
		}
	}
}
