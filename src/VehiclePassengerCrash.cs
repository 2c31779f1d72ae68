/*
 * A seat that never permits a voluntary exit. Its FixedUpdate only pushes the vehicle velocity
 * onto the passenger on the server, and an RPC shows a tooltip built from the four movement key
 * mappings.
 */
using uLink;
using UnityEngine;

public class VehiclePassengerCrash : VehiclePassenger
{
	/// <summary>
	/// The exit search still fills exitPosition, but false is returned. EnsureEmpty on the server
	/// depends on this result, so emptying this seat there always applies damage instead.
	/// </summary>
	public override bool CanExit(out Vector3 exitPosition, bool force)
	{
		GetExitPosition(out exitPosition);
		return false;
	}

	/// <summary>
	/// Because base.FixedUpdate is not called, TicksTillExitAvailable never counts down after
	/// entry, and ExitAvailable stays false.
	/// </summary>
	public override void FixedUpdate()
	{
		if (uLink.Network.isServer && Passenger != null)
		{
			EntityReferenceCache passengerRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(Passenger.transform);
			if (passengerRefCache == null)
			{
				Debug.LogWarningFormat(Passenger, "Passenger {0} wasn't null but didn't have ref cache? FUCKING HOW", Passenger.name);
			}
			passengerRefCache.Motor.Set_currentVelocity(_vehicle.GetVelocity());
		}
	}

	[uLink.RPC]
	public void ShowCrawlMessage()
	{
		ControlMappingQuery controlMappingQuery = Singleton<OptionsManager>.Instance.ControlMappingQuery;
		string forwardKey = controlMappingQuery.GetMapping("MoveForwards");
		string backwardKey = controlMappingQuery.GetMapping("MoveBackwards");
		string leftKey = controlMappingQuery.GetMapping("StrafeLeft");
		string rightKey = controlMappingQuery.GetMapping("StrafeRight");
		string tooltip = LocalizationUtilities.TryTranslation("UI/Vehicles/Crash Vehicle Tooltip");
		// The keys are passed to the format in the order forward, left, backward, right.
		Singleton<AlertPanelManager>.Instance.TipAlert("VehiclePassenger", tooltip.SafeFormat(forwardKey, leftKey, backwardKey, rightKey), 999);
	}
}
