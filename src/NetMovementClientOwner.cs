/*
 * Handles client-side movement for the locally owned player. Each tick simulates the motor from
 * input and records two 200-entry histories keyed by entity tick: position, velocity and crouch,
 * perspective and sight flags, plus the motor's rewind state. When a server update for a past tick
 * disagrees with that record, the component rewinds through NetworkEntityManagerPlayerOwner,
 * applies the server state and replays to the present. The jump in position is kept as a
 * correction offset that is added to rendering and shrinks each frame and each tick. UpdateToTick
 * interpolates the histories at a fractional tick to drive the camera and renderer.
 */
using System;
using UnityEngine;
using uLink;
using NetworkMessageInfo = uLink.NetworkMessageInfo;

public class NetMovementClientOwner : NetworkEntityComponentBase
{
	private EntityReferenceCache _refCache;

	private Vector3 _correctionOffset;

	private NetworkEntityManagerPlayerOwner _networkManagerOwner;

	private readonly HistoryBufferSeq<NetMovementServerPlayerOwned.ServerOwnedState> _serverOwnedHistory;

	private readonly HistoryBufferSeq<CharMotorRewindDependantState> _rewindDependantHistory;

	private readonly PlayerMovementRenderOutputs _movementOutputs = new PlayerMovementRenderOutputs();

	/// <summary>
	/// Decay rate per second for the correction offset. At 3 and 60 frames per second, ReduceOffset
	/// removes about 5% of the offset each frame.
	/// </summary>
	public float CorrectionSpeed = 3f;

	public NetMovementClientOwner()
	{
		_serverOwnedHistory = new HistoryBufferSeq<NetMovementServerPlayerOwned.ServerOwnedState>(200);
		_rewindDependantHistory = new HistoryBufferSeq<CharMotorRewindDependantState>(200);
	}

	public void Awake()
	{
		_refCache = GetComponent<EntityReferenceCache>();
		_networkManagerOwner = GetComponent<NetworkEntityManagerPlayerOwner>();
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		_refCache.Transform.localRotation = Quaternion.identity;
		_correctionOffset = Vector3.zero;
		// Seeds the tick-0 entry with the spawn pose so lookups have a starting state.
		NetMovementServerPlayerOwned.ServerOwnedState data = _serverOwnedHistory.GetForSave(0).Data;
		data.Position = _refCache.Transform.position;
		data.Velocity = Vector3.zero;
		data.IsCrouching = _refCache.Motor.State.IsCrouching;
		data.IsSighted = _refCache.Motor.State.SightedState;
		data.IsFirstPerson = _refCache.Motor.State.Perspective == EPerspective.FirstPerson;
	}

	private void Update()
	{
		ReduceOffset();
	}

	public void UpdateToTick(double EntityTimeFluid)
	{
		// For example, 12.25 gives tick 12 and fraction 0.25, blending the entries for ticks 12
		// and 13 by a quarter.
		int tick = Math.Max(0, (int)EntityTimeFluid);
		double fraction = EntityTimeFluid - (double)tick;
		VehiclePassenger insideVehicle = _refCache.Motor.InsideVehicle;
		int nextTick = tick + 1;
		NetMovementServerPlayerOwned.ServerOwnedState serverState = _serverOwnedHistory.GetTime(tick, true);
		NetMovementServerPlayerOwned.ServerOwnedState nextServerState = _serverOwnedHistory.GetTime(nextTick, true);
		CharMotorRewindDependantState motorState = _rewindDependantHistory.GetTime(tick, true);
		CharMotorRewindDependantState nextMotorState = _rewindDependantHistory.GetTime(nextTick, true);
		// Nothing renders if tick has no entry, or if the lookups for tick and tick+1 return the
		// same entry.
		if (serverState == null || serverState == nextServerState)
		{
			return;
		}
		Vector3 renderPosition;
		Vector3 velocity;
		float crouchHeight;
		float sightedAmount;
		float sprintAmount;
		// With a next entry, the two ticks are blended. Otherwise the latest entry is used as is.
		if (nextServerState != null)
		{
			float blend = (float)fraction;
			Vector3 lerpedPosition = Vector3.Lerp(serverState.Position, nextServerState.Position, blend);
			if (lerpedPosition.IsNan())
			{
				Debug.Log("_lastRenderPosition velocity nan" + lerpedPosition);
			}
			if (_correctionOffset.IsNan())
			{
				Debug.Log("OffsetTransform velocity nan" + _correctionOffset);
				_correctionOffset = Vector3.zero;
			}
			// Inside a vehicle the transform position is used, and the correction offset is
			// ignored.
			if (insideVehicle == null)
			{
				renderPosition = lerpedPosition + _correctionOffset;
			}
			else
			{
				renderPosition = _refCache.Transform.position;
			}
			velocity = Vector3.Lerp(motorState.PreMoveVelocity, nextMotorState.PreMoveVelocity, blend);
			crouchHeight = Mathf.Lerp(motorState.CrouchHeight, nextMotorState.CrouchHeight, blend);
			sightedAmount = Mathf.Lerp(motorState.SightedAmount, nextMotorState.SightedAmount, blend);
			sprintAmount = Mathf.Lerp(motorState.SprintAmount, nextMotorState.SprintAmount, blend);
		}
		else
		{
			if (insideVehicle == null)
			{
				renderPosition = serverState.Position + _correctionOffset;
			}
			else
			{
				renderPosition = _refCache.Transform.position;
			}
			velocity = serverState.Velocity;
			crouchHeight = motorState.CrouchHeight;
			sightedAmount = motorState.SightedAmount;
			sprintAmount = motorState.SprintAmount;
			DebugHelper.Dump("Capping out client buffer", 187, DebugLoggingLevel.High);
		}
		if (insideVehicle != null)
		{
			velocity = Vector3.zero;
		}
		Vector3 direction = _refCache.InputController.GetDirectionVector();
		Quaternion aimRotation = _refCache.Motor.State.AimRotation;
		_refCache.Motor.UpdateInputDirection(ref aimRotation, ref direction, false);
		if (_refCache.Motor.InsideVehicle != null)
		{
			_refCache.Motor.InsideVehicle.SendInput(ref _refCache.Motor.InputControls);
		}
		_refCache.PlayerCamera.UpdateCameraRender(renderPosition, aimRotation, Quaternion.LookRotation(direction), _refCache.Motor.RootRotationXCache, crouchHeight, sightedAmount, _refCache.Motor.GetPerspective() == EPerspective.FirstPerson);
		_movementOutputs.Position = renderPosition;
		_movementOutputs.AimDirection = Vector3.forward;
		_movementOutputs.RenderFacingDirection = _refCache.PlayerCamera.RenderData.RootRotation;
		_movementOutputs.RenderUpDownRotation = _refCache.PlayerCamera.RenderData.FireRotationWorldSpace.eulerAngles.x;
		_movementOutputs.CrouchHeight = crouchHeight;
		_movementOutputs.SightedAmount = sightedAmount;
		_movementOutputs.Velocity = velocity;
		_movementOutputs.IsGrounded = motorState.IsGrounded;
		_movementOutputs.IsInWater = motorState.IsInWater;
		// True for the three ticks counted 0, 1 and 2 after a jump.
		_movementOutputs.IsJump = motorState.TicksSinceJump < 3;
		_movementOutputs.SprintAmount = sprintAmount;
		_refCache.RenderManager.UpdateMovementRendererData(_movementOutputs);
	}

	private void ReduceOffset()
	{
		if (_correctionOffset != Vector3.zero)
		{
			// The step is proportional to the offset length. With magnitude 2, speed 3 and
			// deltaTime 0.02, the step is 0.12, leaving 1.88.
			_correctionOffset = Vector3.MoveTowards(_correctionOffset, Vector3.zero, CorrectionSpeed * Time.deltaTime * _correctionOffset.magnitude);
		}
	}

	/// <summary>
	/// All fields are read before the vehicle check, so the stream and packer are consumed even
	/// when the update is ignored.
	/// </summary>
	public void ReadOwnerUpdate(int messageTime, BitStream stream, BitPacker packer, NetworkMessageInfo info)
	{
		Vector3 p = stream.ReadVector3();
		Vector3 v = stream.ReadVector3();
		bool crouching = packer.ReadBit();
		bool firstPerson = packer.ReadBit();
		bool sighted = packer.ReadBit();
		if (_refCache.Motor.InsideVehicle != null)
		{
			return;
		}
		int entityTime = NetworkManager.EntityTime;
		Vector3 renderedPosition = _refCache.Transform.position + _correctionOffset;
		int tickOffset = messageTime - entityTime;
		// tickOffset is the message tick minus the current tick. For example, message tick 880 at
		// tick 1000 gives -120, which snaps position and velocity without any replay.
		if (tickOffset < -100 || tickOffset < -_serverOwnedHistory.MaxHistory)
		{
			_refCache.Transform.position = p;
			_refCache.Motor.CurrentVelocity = v;
			return;
		}
		NetMovementServerPlayerOwned.ServerOwnedState data = _serverOwnedHistory.GetForSave(messageTime).Data;
		// The tolerances are squared: 0.01 means 0.1 units of position or velocity difference. A
		// matching record needs no correction.
		if ((data.Position - p).sqrMagnitude < 0.01f && (data.Velocity - v).sqrMagnitude < 0.01f && data.IsCrouching == crouching && data.IsFirstPerson == firstPerson && data.IsSighted == sighted)
		{
			return;
		}
		if (InstantDebug.IsDebug)
		{
			DebugHelper.Dump("Executing a correction: " + tickOffset, 12, DebugLoggingLevel.High);
		}
		// The history entry is overwritten first so the corrected server state stays recorded for
		// that tick. Then the motor is rewound, the state applied, and movement replayed until
		// EntityTime is back at the tick saved above.
		data.Position = p;
		data.Velocity = v;
		data.IsCrouching = crouching;
		data.IsFirstPerson = firstPerson;
		data.IsSighted = sighted;
		_networkManagerOwner.RewindMovement(messageTime);
		_refCache.Transform.position = p;
		_refCache.Motor.CurrentVelocity = v;
		_refCache.Motor.State.IsCrouching = crouching;
		_refCache.Motor.State.SightedState = sighted;
		_refCache.Motor.ChangePerspective(firstPerson ? EPerspective.FirstPerson : EPerspective.ThirdPerson);
		while (NetworkManager.EntityTime < entityTime)
		{
			_networkManagerOwner.ReplayMovement();
		}
		// The offset keeps the rendered position where it was before the correction. An offset
		// over 5 units (25 squared) is dropped, so the character visibly snaps instead.
		_correctionOffset = renderedPosition - _refCache.Transform.position;
		if (_correctionOffset.sqrMagnitude > 25f)
		{
			_correctionOffset = Vector3.zero;
		}
	}

	/// <summary>
	/// Restores motor state and velocity from the histories for the given tick. Position is not
	/// restored here.
	/// </summary>
	public void Rewind(int time)
	{
		CharMotorRewindDependantState rewindState = _rewindDependantHistory.GetTime(time, false);
		_refCache.Motor.State.SetValuesFrom(rewindState);
		NetMovementServerPlayerOwned.ServerOwnedState serverState = _serverOwnedHistory.GetTime(time, false);
		_refCache.Motor.CurrentVelocity = serverState.Velocity;
	}

	public void SaveRewindState()
	{
		CharMotorRewindDependantState data = _rewindDependantHistory.GetForSave(NetworkManager.EntityTime).Data;
		data.SetValuesFrom(_refCache.Motor.State);
	}

	public void SaveServerHistory()
	{
		NetMovementServerPlayerOwned.ServerOwnedState data = _serverOwnedHistory.GetForSave(NetworkManager.EntityTime).Data;
		data.Position = _refCache.Transform.position;
		data.Velocity = _refCache.Motor.CurrentVelocity;
		data.IsCrouching = _refCache.Motor.State.IsCrouching;
		data.IsFirstPerson = _refCache.Motor.State.Perspective == EPerspective.FirstPerson;
		data.IsSighted = _refCache.Motor.State.SightedState;
	}

	/// <summary>
	/// Simulates one tick from input, then trims the correction offset and saves both histories
	/// under the current EntityTime.
	/// </summary>
	public void Tick(float tickSize, ref InputControls input)
	{
		if (_refCache.Motor == null)
		{
			Debug.LogError("_character was null!", this);
			return;
		}
		Vector3 position = _refCache.Transform.position;
		_refCache.Motor.InputControls = input;
		_refCache.Motor.Simulate(tickSize);
		Vector3 moved = _refCache.Transform.position - position;
		// An axis's offset shrinks only when this tick's movement runs against it. For example,
		// offset x 0.5 with movement x -0.2 becomes 0.3, while movement +0.2 leaves it unchanged.
		if (Mathf.Abs(_correctionOffset.x) > Mathf.Abs(_correctionOffset.x + moved.x))
		{
			_correctionOffset.x = Mathf.Max(Mathf.Abs(_correctionOffset.x) - Mathf.Abs(moved.x), 0f) * Mathf.Sign(_correctionOffset.x);
		}
		if (Mathf.Abs(_correctionOffset.z) > Mathf.Abs(_correctionOffset.z + moved.z))
		{
			_correctionOffset.z = Mathf.Max(Mathf.Abs(_correctionOffset.z) - Mathf.Abs(moved.z), 0f) * Mathf.Sign(_correctionOffset.z);
		}
		if (Mathf.Abs(_correctionOffset.y) > Mathf.Abs(_correctionOffset.y + moved.y))
		{
			_correctionOffset.y = Mathf.Max(Mathf.Abs(_correctionOffset.y) - Mathf.Abs(moved.y), 0f) * Mathf.Sign(_correctionOffset.y);
		}
		SaveServerHistory();
		SaveRewindState();
	}

	public void ResetOffset()
	{
		_correctionOffset = Vector3.zero;
	}
}
