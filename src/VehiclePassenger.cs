/*
 * Manages one seat of a vehicle. SetPassenger first reserves the seat for a character,
 * EnterVehicle then parents the character under the seat, and ExitVehicle later releases it at a
 * world position found by the exit search. GetExitPosition tries the configured exits in order,
 * checks each with IsSafeExit, and falls back to a point above the seat. EnsureEmpty runs when the
 * seat is disabled or destroyed: it exits the occupant, or applies damage when no legal exit
 * exists or when asked to. The server moves culling trackers and drives the passenger's velocity,
 * while the client handles animation, view angle and tooltips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public partial class VehiclePassenger : HurtMonoBehavior, INotifyBeforeDisabled
{
	/// <summary>
	/// Raised at the start of ExitVehicle, before any state changes; PostOnExit is raised after the
	/// seat has been cleared.
	/// </summary>
	public event SimpleDelegate OnExit;

	public event SimpleDelegate PostOnExit;

	/// <summary>
	/// Raised in EnterVehicle once the server passenger check passes and before the character is
	/// moved; PostOnEnter follows once it is seated.
	/// </summary>
	public event SimpleDelegate OnEnter;

	public event SimpleDelegate PostOnEnter;

	[UnityEngine.Serialization.FormerlySerializedAs("VehicleIndex")]
	public int AnimationTypeIndex;

	/// <summary>
	/// Local position of the passenger under this seat's transform, applied in EnterVehicle.
	/// </summary>
	public Vector3 SeatOffset;

	/// <summary>
	/// Latest controls passed to SendInput; reset to EmptySeatInput on net instantiation and on
	/// exit.
	/// </summary>
	public InputControls CurrentInput;

	/// <summary>
	/// Used by the fallback exit, which is the point MidBodyHeight + 1 above the seat in seat-local
	/// space.
	/// </summary>
	public float MidBodyHeight = 1f;

	public Vector3 CamPivotPoint;

	/// <summary>
	/// Added along world up after CamPivotPoint has been transformed out of seat space.
	/// </summary>
	public float CamPivotYWorldSpaceOffset;

	public Vector3 CamFocusPoint;

	public float CamDistance;

	/// <summary>
	/// At RootLocked or above, the camera follows only the parent's yaw; any non-zero value also
	/// clears crouching on entry.
	/// </summary>
	public EVehicleRotationLockLevel RotationLockLevel = EVehicleRotationLockLevel.RootLocked;

	/// <summary>
	/// Returned by GetAngleRestrictions; the default is 99999 on both axes.
	/// </summary>
	public Vector2 AimRestriction = Vector2.one * 99999f;

	/// <summary>
	/// Seat-local start of the line check in IsSafeExit; it is rotated with the seat but not
	/// scaled.
	/// </summary>
	public Vector3 SafetyExitCastSourcePosition = Vector3.up;

	[HideInInspector]
	public List<VehicleExitPosition> Exits = new List<VehicleExitPosition>();

	/// <summary>
	/// Colliders that IsSafeExit's line check ignores, so the vehicle's own body does not fail its
	/// exits.
	/// </summary>
	public List<Collider> LocalVehicleColliders = new List<Collider>();

	public bool ForceThirdPersonCamera;

	[NonSerialized]
	public GameObject Passenger;

	[NonSerialized]
	public GameObject LastPassenger;

	/// <summary>
	/// Fixed steps left before exiting is allowed; EnterVehicle sets it to 25.
	/// </summary>
	protected int TicksTillExitAvailable;

	/// <summary>
	/// Time.time of the last exit search that CanExit actually ran.
	/// </summary>
	private float _lastExitCheck;

	private float _exitCheckTimeout = 0.5f;

	private bool _hasExited;

	/// <summary>
	/// Found among ancestors; when it is absent, velocity falls back to zero.
	/// </summary>
	protected IVehicle _vehicle;

	protected Transform _vehicleTransform;

	private NetworkCullCellTrackerServerOwned _cullTracker;

	private VehiclePlayerAnimator _playerAnimator;

	private NetworkEntityManagerVehicleServer _entityManagerVehicleServer;

	private CharacterMotorSimple _characterMotor;

	/// <summary>
	/// Entity time read by GetTransformInChildTime; 0 means the current transform is used.
	/// </summary>
	private int _childSimulateTime;

	private NetworkEntityManagerBase _entityManager;

	/// <summary>
	/// Input assigned whenever the seat becomes empty.
	/// </summary>
	public InputControls EmptySeatInput;

	public virtual void Awake()
	{
		// Every reference is looked up in ancestors, so the seat must sit under the vehicle
		// hierarchy; the cast leaves _entityManagerVehicleServer null for any other manager type.
		_entityManager = transform.GetComponentInAncestors<NetworkEntityManagerBase>();
		_cullTracker = transform.GetComponentInAncestors<NetworkCullCellTrackerServerOwned>();
		_playerAnimator = transform.GetComponentInAncestors<VehiclePlayerAnimator>();
		_entityManagerVehicleServer = _entityManager as NetworkEntityManagerVehicleServer;
		_vehicle = transform.GetComponentByInterfaceInAncestors<IVehicle>();
		// The vehicle transform comes from the IVehicle when there is one, else from a
		// VehicleProxyBase ancestor; with neither it stays null and an error is logged.
		if (_vehicle != null)
		{
			_vehicleTransform = _vehicle.GetTransform();
		}
		else
		{
			VehicleProxyBase vehicleProxy = transform.GetComponentInAncestors<VehicleProxyBase>();
			if (vehicleProxy != null)
			{
				_vehicleTransform = vehicleProxy.transform;
			}
			else
			{
				Debug.LogError("Couldn't determine top level vehicle transform", gameObject);
			}
		}
	}

	public virtual void OnNetInstantiate()
	{
		// Resets the seat to empty, with exits allowed at once because the countdown is 0 and
		// _hasExited is false.
		Passenger = null;
		TicksTillExitAvailable = 0;
		CurrentInput = EmptySeatInput;
		_hasExited = false;
	}

	public void OnDisable()
	{
		// EnsureEmpty returns at once on an empty seat, so a later call from PreDisable or
		// OnNetDestroy after this one changes nothing.
		EnsureEmpty();
	}

	public virtual void FixedUpdate()
	{
		// Counts down once per fixed step, so the 25 set on entry opens the exit after 25 steps.
		if (TicksTillExitAvailable > 0)
		{
			TicksTillExitAvailable--;
			// Only the passenger's owning client sees the exit tooltip, shown once as the counter
			// reaches 0, with the Use key mapping filled into the translated text.
			if (TicksTillExitAvailable == 0 && Passenger != null && Passenger.HNetworkView().networkView.isOwner)
			{
				string mapping = Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("Use");
				string tooltip = LocalizationUtilities.TryTranslation("UI/Vehicles/Exit Vehicle Tooltip");
				Singleton<AlertPanelManager>.Instance.TipAlert("VehiclePassenger", tooltip.SafeFormat(mapping), 999);
			}
		}
		// On the server the passenger's motor velocity follows the vehicle every step; with no
		// IVehicle it is set to zero.
		if (uLink.Network.isServer && Passenger != null)
		{
			EntityReferenceCache passengerRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(Passenger.transform);
			passengerRefCache.Motor.Set_currentVelocity(_vehicle != null ? _vehicle.GetVelocity() : Vector3.zero);
		}
	}

	public virtual bool EnterVehicle(CharacterMotorSimple passenger)
	{
		// A character already seated elsewhere is first emptied from that seat at that seat's
		// position.
		if (passenger.InsideVehicle != null)
		{
			passenger.InsideVehicle.UnsafeEmpty();
		}
		// On the server, SetPassenger must already have reserved this seat for the same object;
		// otherwise the method returns false, and only the earlier seat-emptying has taken effect.
		if (uLink.Network.isServer && Passenger != passenger.gameObject)
		{
			Debug.Log("Something went wrong with entering vehicle, passenger doesn't match");
			return false;
		}
		_characterMotor = passenger;
		if (this.OnEnter != null)
		{
			this.OnEnter();
		}
		Oxide.Core.Interface.CallHook("IOnEnterVehicle", passenger.networkView.Owner, this);
		_hasExited = false;
		// Client: the animator gets this seat's animation index and zero velocity and is
		// registered with the vehicle's animator; in first person the view angle is reset to
		// identity.
		if (!uLink.Network.isServer)
		{
			CharacterAnimationInputs animationInputs = passenger.RefCache.RenderManager.AnimationInputs;
			animationInputs.SetInt("vehicleindex", AnimationTypeIndex);
			animationInputs.SetVelocity(Vector3.zero);
			_playerAnimator.RegisterAnimator(animationInputs);
			if (passenger.GetPerspective() == EPerspective.FirstPerson)
			{
				FPSInputController fpsInput = passenger.GetComponent<FPSInputController>();
				if (fpsInput != null)
				{
					fpsInput.ResetViewAngle(Quaternion.identity);
				}
			}
		}
		else
		{
			// Server: the player's culling tracker is made a child of the vehicle's tracker.
			NetworkCullCellTrackerPlayerOwned playerCullTracker = passenger.GetComponent<NetworkCullCellTrackerPlayerOwned>();
			if (playerCullTracker != null)
			{
				playerCullTracker.SetParent(_cullTracker);
			}
		}
		CharacterController characterController = passenger.GetComponent<CharacterController>();
		if (characterController != null)
		{
			// The passenger's CharacterController stops detecting collisions while seated.
			characterController.detectCollisions = false;
		}
		passenger.InsideVehicle = this;
		if (RotationLockLevel != 0)
		{
			passenger.State.IsCrouching = false;
		}
		// Parenting under the seat makes the passenger move with it; localPosition then puts it at
		// SeatOffset.
		passenger.transform.parent = base.transform;
		passenger.transform.localPosition = GetSeatOffset();
		passenger.transform.localRotation = Quaternion.identity;
		Passenger = (LastPassenger = passenger.gameObject);
		// Starts the exit lockout that FixedUpdate counts down.
		TicksTillExitAvailable = 25;
		if (ForceThirdPersonCamera)
		{
			// Third person is locked until ExitVehicle unlocks it.
			passenger.ChangePerspective(EPerspective.ThirdPerson);
			passenger.LockPerspective(locked: true);
		}
		if (this.PostOnEnter != null)
		{
			this.PostOnEnter();
		}
		return true;
	}

	public virtual void ExitVehicle(CharacterMotorSimple passenger, Vector3 velocity, Vector3 exitPosition)
	{
		// A null motor returns before any event is raised.
		if (passenger == null)
		{
			return;
		}
		if (this.OnExit != null)
		{
			this.OnExit();
		}
		Oxide.Core.Interface.CallHook("IOnExitVehicle", passenger.networkView.Owner, this);
		if (ForceThirdPersonCamera)
		{
			passenger.LockPerspective(locked: false);
		}
		// Clears the reference that KickPassengerServer and GetCharacterMotor rely on.
		_characterMotor = null;
		// Removes this seat's continuous contribution to the vehicle's Weight effect, when the
		// vehicle has stats and that effect.
		EntityStats vehicleStats = RefTrackedBehavior<EntityStats>.GetByTransform(_vehicleTransform);
		if (vehicleStats != null)
		{
			IEntityFluidEffect weightEffect = vehicleStats.GetFluidEffect(EntityFluidEffectKeyDatabase.Instance.Weight);
			if (weightEffect != null)
			{
				weightEffect.RemoveContinuousEffect(this);
			}
		}
		if (!uLink.Network.isServer)
		{
			CharacterAnimationInputs animationInputs = passenger.RefCache.RenderManager.AnimationInputs;
			animationInputs.SetInt("vehicleindex", 0);
			_playerAnimator.DeregisterAnimator(animationInputs);
		}
		// Unparenting comes before the position is set, so exitPosition is treated as a world
		// position.
		passenger.transform.parent = null;
		passenger.transform.rotation = Quaternion.identity;
		if (!uLink.Network.isServer)
		{
			FPSInputController fpsInput = passenger.GetComponent<FPSInputController>();
			if (fpsInput != null)
			{
				// The client's view angle takes the camera's current rotation.
				fpsInput.ResetViewAngle(Singleton<CameraManager>.Instance.transform.rotation);
			}
		}
		passenger.MotorRotationChangedFix();
		passenger.transform.position = exitPosition;
		passenger.InsideVehicle = null;
		// The passenger leaves with the given velocity; UnsafeEmpty and EnsureEmpty pass the
		// vehicle's.
		passenger.CurrentVelocity = velocity;
		// Freeing the seat here is what lets SetPassenger accept a new occupant.
		Passenger = null;
		CurrentInput = EmptySeatInput;
		if (uLink.Network.isServer)
		{
			NetworkCullCellTrackerPlayerOwned playerCullTracker = passenger.GetComponent<NetworkCullCellTrackerPlayerOwned>();
			if (playerCullTracker != null)
			{
				// Server: the player's culling tracker is detached from the vehicle's.
				playerCullTracker.SetParent(null);
			}
		}
		if (passenger.networkView.isOwner && uLink.Network.isClient)
		{
			// Removes the exit tooltip on the owning client only.
			Singleton<AlertPanelManager>.Instance.RemoveAlert("VehiclePassenger");
		}
		if (uLink.Network.isServer)
		{
			passenger.RemoveRPCsByName("EnterVehicle");
		}
		if (this.PostOnExit != null)
		{
			this.PostOnExit();
		}
	}

	public EVehicleRotationLockLevel GetRotationLockLevel()
	{
		return RotationLockLevel;
	}

	public void BeginExit()
	{
		// Blocks further exit requests until the next EnterVehicle clears the flag.
		_hasExited = true;
	}

	public bool ExitAvailable()
	{
		// True only once the entry countdown has run out and BeginExit has not been called since
		// entry.
		return TicksTillExitAvailable <= 0 && !_hasExited;
	}

	public virtual bool SetPassenger(GameObject passenger)
	{
		// A dead passenger is refused. A live one with a ref cache drops its heavy slots before
		// the occupancy check, so this happens even when false is then returned. Null skips these
		// checks: it fills an empty seat with null and returns true, but it cannot clear a taken
		// seat.
		if (passenger != null)
		{
			EntityReferenceCache passengerRefCache = RefTrackedBehavior<EntityReferenceCache>.GetByTransform(passenger.transform);
			if (passengerRefCache != null)
			{
				if (passengerRefCache.PlayerStatManager != null && passengerRefCache.PlayerStatManager.Dead)
				{
					return false;
				}
				passengerRefCache.Storage.DropHeavySlots();
			}
		}
		if (Passenger == null)
		{
			Passenger = passenger;
			return true;
		}
		return false;
	}

	public void GetVehicleCamera(Quaternion lookDirection, Quaternion parentRotation, out Vector3 position, out Quaternion rotation, out Vector3 pivotPosition)
	{
		// Locked: the look direction is applied relative to the parent's yaw only, so parent pitch
		// and roll do not move the camera. Example: yaw 90, identity look and CamDistance 5 put
		// the camera 5 units along world -X from the pivot.
		if (RotationLockLevel >= EVehicleRotationLockLevel.RootLocked)
		{
			float yaw = parentRotation.eulerAngles.y;
			Quaternion yawRotation = Quaternion.Euler(0f, yaw, 0f);
			pivotPosition = base.transform.TransformPoint(CamPivotPoint) + Vector3.up * CamPivotYWorldSpaceOffset;
			position = pivotPosition + yawRotation * lookDirection * Vector3.back * CamDistance;
			rotation = Quaternion.LookRotation(base.transform.TransformPoint(CamFocusPoint) - position, Vector3.up);
		}
		else
		{
			// Unlocked: the look direction is used in world space as given.
			pivotPosition = base.transform.TransformPoint(CamPivotPoint) + Vector3.up * CamPivotYWorldSpaceOffset;
			position = pivotPosition + lookDirection * Vector3.back * CamDistance;
			rotation = Quaternion.LookRotation(base.transform.TransformPoint(CamFocusPoint) - position, Vector3.up);
		}
	}

	public virtual Vector3 GetVelocity()
	{
		if (_vehicle != null)
		{
			return _vehicle.GetVelocity();
		}
		return Vector3.zero;
	}

	public void SendInput(ref InputControls controls)
	{
		CurrentInput = controls;
		// Arrival time that HasOutdatedInput compares against.
		_inputTime = Time.time;
	}

	private float _inputTime;

	public bool HasOutdatedInput()
	{
		// Input is stale when more than about 0.056 s has passed since the last SendInput; an
		// empty seat never counts as stale.
		return HasPassenger() && Time.time - _inputTime > 0.055555556f;
	}

	public Vector3 GetSeatOffset()
	{
		return SeatOffset;
	}

	public Transform GetVehicleTransform()
	{
		return _vehicleTransform;
	}

	/// <summary>
	/// Without force, the exit search runs at most once per _exitCheckTimeout (0.5 s); calls in
	/// between answer false.
	/// </summary>
	public virtual bool CanExit(out Vector3 exitPosition, bool force)
	{
		if (!force && Time.time - _lastExitCheck < _exitCheckTimeout)
		{
			exitPosition = Vector3.zero;
			return false;
		}
		// The timestamp is updated only when a search actually runs, forced or not.
		_lastExitCheck = Time.time;
		return GetExitPosition(out exitPosition);
	}

	public bool GetExitPosition(out Vector3 position)
	{
		Vector3 seatPosition = base.transform.position;
		Quaternion seatRotation = base.transform.rotation;
		for (int i = 0; i < Exits.Count; i++)
		{
			Vector3 exitPosition = Exits[i].Position;
			// With CastToGround, a 1-unit ray down from the exit against PlayerGhost moves it to
			// the hit point plus 0.2 seat-local up; on a miss the configured point is kept.
			if (Exits[i].CastToGround)
			{
				RaycastHit hitInfo;
				Vector3 origin = seatPosition + seatRotation * exitPosition;
				if (Physics.Raycast(origin, Vector3.down, out hitInfo, 1f, (int)LayerMaskManager.PlayerGhost))
				{
					exitPosition = Quaternion.Inverse(seatRotation) * (hitInfo.point - seatPosition) + Vector3.up * 0.2f;
				}
			}
			if (IsSafeExit(seatPosition, seatRotation, exitPosition))
			{
				position = seatPosition + seatRotation * exitPosition;
				return true;
			}
		}
		// Fallback straight above the seat: with MidBodyHeight 1 it is 2 units up. The position is
		// written even when unsafe, and only the return value reports that.
		Vector3 fallbackPosition = Vector3.up * MidBodyHeight + Vector3.up;
		position = seatPosition + seatRotation * fallbackPosition;
		return IsSafeExit(seatPosition, seatRotation, fallbackPosition);
	}

	public bool IsSafeExit(Vector3 vehiclePosition, Quaternion vehicleRotation, Vector3 localExitPosition)
	{
		// A capsule of radius 0.5 with ends 0.5 and 1.5 world-up from the exit spans 0 to 2 above
		// it; any non-trigger PlayerGhost collider there fails the exit.
		Vector3 exitOffset = vehicleRotation * localExitPosition;
		Vector3 capsuleTop = vehiclePosition + exitOffset + Vector3.up * 1.5f;
		Vector3 capsuleBottom = vehiclePosition + exitOffset + Vector3.up * 0.5f;
		if (Physics.CheckCapsule(capsuleTop, capsuleBottom, 0.5f, (int)LayerMaskManager.PlayerGhost, QueryTriggerInteraction.Ignore))
		{
			return false;
		}
		// A line from the cast source to 1 unit above the exit must then cross no VehicleExit
		// collider outside LocalVehicleColliders, so an exit behind another collider fails.
		Vector3 exitPoint = vehiclePosition + exitOffset + Vector3.up;
		Vector3 castSource = vehiclePosition + vehicleRotation * SafetyExitCastSourcePosition;
		RaycastHit[] hits = Physics.RaycastAll(castSource, exitPoint - castSource, (exitPoint - castSource).magnitude, (int)LayerMaskManager.VehicleExit, QueryTriggerInteraction.Ignore);
		foreach (RaycastHit hit in hits)
		{
			if (LocalVehicleColliders.Contains(hit.collider))
			{
				continue;
			}
			return false;
		}
		return true;
	}

	public void UnsafeEmpty()
	{
		// Exits at the seat's own position with no exit search, clearing the weapon equip override
		// first.
		if (Passenger != null)
		{
			Passenger.GetComponent<EquippedHandlerBase>().SetEquipOverride(isOverriden: false, weaponOnly: true);
			ExitVehicle(Passenger.GetComponent<CharacterMotorSimple>(), GetVelocity(), base.transform.position);
		}
	}

	public void EnsureEmpty(bool killPassenger = false, Inventory deathDropStorage = null)
	{
		if (Passenger != null)
		{
			Vector3 exitPosition;
			bool hasExit = true;
			// Server: CanExit is forced, so the 0.5 s throttle does not apply. Client: the search
			// result is ignored and hasExit stays true, so the passenger always exits unless
			// killPassenger is set.
			if (uLink.Network.isServer)
			{
				hasExit = CanExit(out exitPosition, force: true);
			}
			else
			{
				GetExitPosition(out exitPosition);
			}
			if (hasExit && !killPassenger)
			{
				Passenger.GetComponent<EquippedHandlerBase>().SetEquipOverride(isOverriden: false, weaponOnly: true);
				ExitVehicle(Passenger.GetComponent<CharacterMotorSimple>(), GetVelocity(), exitPosition);
			}
			else
			{
				if (!hasExit)
				{
					Debug.LogWarning("No legal exit found during VehiclePassenger.EnsureEmpty(), killing player", Passenger);
				}
				// With a drop storage, each item in the game mode's drop list moves from the
				// passenger's inventory into it before the damage is applied.
				if (deathDropStorage != null)
				{
					Inventory passengerInventory = Passenger.GetComponent<Inventory>();
					List<ItemObject> inventoryDrop = Singleton<GameManager>.Instance.GameMode.GetInventoryDrop(Singleton<GameManager>.Instance.GetIdentity(Passenger.HNetworkView().owner), passengerInventory, true);
					for (int i = 0; i < inventoryDrop.Count; i++)
					{
						ItemObject itemObject = inventoryDrop[i];
						deathDropStorage.GiveItemServer(itemObject, 0, int.MaxValue, false, true);
						InventoryUtilities.RemoveItem(passengerInventory, itemObject);
					}
				}
				// Applies a -1000 Damage fluid effect to the passenger, tagged with vehicle damage
				// source data.
				new EntityEffectFluid(EntityFluidEffectKeyDatabase.Instance.Damage, EEntityEffectFluidModifierType.AddValuePure, -1000f, 0f, false, true, true, float.MinValue, float.MaxValue).OverrideSourceData(EntityEffectSourceData.VehicleDamage).Apply(RefTrackedBehavior<EntityStats>.GetByTransform(Passenger.transform), EHitboxItem.None, 1f);
			}
		}
	}

	public bool HasPassenger()
	{
		return Passenger != null;
	}

	public Vector2 GetAngleRestrictions()
	{
		return AimRestriction;
	}

	public int GetTimeTick()
	{
		return _entityManager.EntityTime;
	}

	public void SetChildSimulateTime(int parentTimeOnOwner)
	{
		_childSimulateTime = parentTimeOnOwner;
	}

	public void GetTransformInChildTime(out Vector3 parentPosition, out Quaternion parentRotation, out Vector3 seatOffset)
	{
		// A nonzero child time uses the server history row for that time when one exists;
		// otherwise the entity manager's current transform is used. The seat offset is the same
		// either way.
		if (_childSimulateTime != 0)
		{
			HitboxHistoryRow transformAtTime = _entityManagerVehicleServer.GetTransformAtTime(_childSimulateTime);
			if (transformAtTime != null)
			{
				parentRotation = transformAtTime.Rotation;
				parentPosition = transformAtTime.Position;
				seatOffset = SeatOffset;
				return;
			}
		}
		parentRotation = _entityManager.transform.rotation;
		parentPosition = _entityManager.transform.position;
		seatOffset = SeatOffset;
	}

	public void OnNetDestroy()
	{
		EnsureEmpty();
	}

	public CharacterMotorSimple GetCharacterMotor()
	{
		return _characterMotor;
	}

	public void PreDisable()
	{
		EnsureEmpty();
	}

	public void KickPassengerServer()
	{
		if (_characterMotor != null)
		{
			// Searches without the CanExit throttle. With no safe exit the passenger takes the
			// EnsureEmpty damage path; otherwise the motor starts its own exit toward the position
			// found.
			if (!GetExitPosition(out var exitPosition))
			{
				EnsureEmpty(killPassenger: true);
			}
			else
			{
				_characterMotor.InitiateExitVehicle(exitPosition);
			}
		}
	}
}
