/*
 * Handles server-sent RPCs that move this player into or out of a vehicle and swap the camera
 * perspective around it. Both ignore calls not sent by the server, and both stop if the vehicle
 * view is not found. On exit, the perspective in use becomes the vehicle default, unless the
 * vehicle forces third person, and the player's cached perspective is restored. On entry that
 * cached perspective is saved and the vehicle default is applied, but only once some earlier exit
 * has set it.
 */
using UnityEngine;
using uLink;

[SDKScript]
public class PlayerVehicleManager : HurtMonoBehavior {
	private EntityReferenceCache _refCache;

	private EPerspective _vehiclePerspectiveDefault;

	private EPerspective _playerPerspectiveCache;

	private bool _vehiclePerspectiveInit;

	private void Awake() {
		_refCache = GetComponent<EntityReferenceCache>();
	}

	[uLink.RPC]
	public void EnterVehicle(HNetworkViewID vehicleId, uLink.NetworkMessageInfo info) {
		if (info.sender != uLink.NetworkPlayer.server) {
			return;
		}
		EmoteManagerServer emoteManager = GetComponent<EmoteManagerServer>();
		if (emoteManager != null && emoteManager.CurrentlyEmoting) {
			emoteManager.EndEmoteServer(true);
		}
		CharacterMotorSimple motor = _refCache.Motor;
		HNetworkView vehicle = Singleton<HNetworkManager>.Instance.FindView(vehicleId);
		if (vehicle == null) {
			Debug.Log("Couldnt enter vehicle, network view was null " + vehicleId);
			return;
		}
		VehiclePassenger passenger = vehicle.GetComponentByInterface<VehiclePassenger>();
		// Perspective handling also runs on the server, not only for the owning client.
		bool isLocalPlayer = motor.networkView.isOwner || uLink.Network.isServer;
		bool cachePerspective = false;
		if (isLocalPlayer) {
			// Crash passengers keep the previously cached perspective, so the next exit restores
			// that one rather than the current view.
			if (!(passenger is VehiclePassengerCrash)) {
				_playerPerspectiveCache = motor.GetPerspective();
			}
			if (_vehiclePerspectiveInit && _playerPerspectiveCache != _vehiclePerspectiveDefault) {
				motor.ChangePerspective(_vehiclePerspectiveDefault);
				cachePerspective = true;
			}
		}
		bool isEntering = passenger.EnterVehicle(motor);
		// The equip override is set only when entering succeeded and the lock level is EquipLocked
		// or higher. ExitVehicle always clears it.
		if (isEntering && passenger.GetRotationLockLevel() >= EVehicleRotationLockLevel.EquipLocked) {
			EquippedHandlerBase heldHandler = _refCache.EquipHandlerSim ?? (EquippedHandlerBase)_refCache.EquipHandlerProxy;
			heldHandler.SetEquipOverride(true, true);
		}
		if (motor.networkView.isOwner && uLink.Network.isClient && isEntering) {
			motor.GetComponent<NetMovementClientOwner>().ResetOffset();
			// The camera jump smoothing is skipped when the perspective was just switched.
			if (!cachePerspective) {
				Singleton<CameraManager>.Instance.HandleJumpNicely();
			}
		}
	}

	[uLink.RPC]
	public void ExitVehicle(HNetworkViewID vehicleId, Vector3 velocity, Vector3 exitPosition, uLink.NetworkMessageInfo info) {
		if (info.sender != uLink.NetworkPlayer.server) {
			return;
		}
		CharacterMotorSimple motor = _refCache.Motor;
		HNetworkView vehicle = Singleton<HNetworkManager>.Instance.FindView(vehicleId);
		if (vehicle == null) {
			Debug.Log("Couldnt exit vehicle, network view was null");
			return;
		}
		EquippedHandlerBase heldHandler = _refCache.EquipHandlerSim ?? (EquippedHandlerBase)_refCache.EquipHandlerProxy;
		heldHandler.SetEquipOverride(false, true);
		VehiclePassenger passenger = vehicle.GetComponent<VehiclePassenger>();
		bool cachePerspective = false;
		if (motor.networkView.isOwner || uLink.Network.isServer) {
			if (!passenger.ForceThirdPersonCamera) {
				_vehiclePerspectiveDefault = motor.GetPerspective();
				_vehiclePerspectiveInit = true;
			} else {
				motor.LockPerspective(false);
			}
			// Restoring happens after the vehicle default is recorded, so the default captures the
			// in-vehicle view.
			if (motor.GetPerspective() != _playerPerspectiveCache) {
				cachePerspective = true;
				motor.ChangePerspective(_playerPerspectiveCache);
				cachePerspective = true;
			}
		}
		passenger.ExitVehicle(motor, velocity, exitPosition);
		if (!cachePerspective && motor.networkView.isOwner && uLink.Network.isClient) {
			Singleton<CameraManager>.Instance.HandleJumpNicely();
		}
	}
}
