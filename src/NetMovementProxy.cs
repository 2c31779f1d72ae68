/*
 * Shows a remote player from server snapshots. ReadServerUpdate decodes direction, position and
 * six flag bits into a history buffer keyed by tick. UpdateToTick finds the snapshots on either
 * side of a fractional entity time and interpolates between them. UpdateRenderer then pushes the
 * result into the motor and the render manager. Inside a vehicle, position comes from the
 * vehicle's seat rather than from snapshots.
 */
using System;
using UnityEngine;

public class NetMovementProxy : NetworkEntityComponentBase
{
	public HistoryBufferNonSeq<NetMovementProxyState> _history;

	public bool IsGrounded;

	private EntityReferenceCache _refCache;

	private bool _isCrouching;

	private bool _isSighted;

	private Vector3 _direction;

	private Vector3 _currentVelocity;

	/// <summary>
	/// Seconds per tick; it turns a displacement measured in ticks into a velocity in units per
	/// second.
	/// </summary>
	private float _tickSize;

	/// <summary>
	/// One instance is reused every frame and passed to the render manager.
	/// </summary>
	private readonly PlayerMovementRenderOutputs _movementOutputs = new PlayerMovementRenderOutputs();

	private BitPacker _packer;

	private bool _isSprinting;

	private bool _isGrounded;

	private bool _recentJump;

	private Vector3 _position;

	private bool _isSwimming;

	public void Awake()
	{
		_packer = new BitPacker();
		_history = new HistoryBufferNonSeq<NetMovementProxyState>();
		_refCache = GetComponent<EntityReferenceCache>();
		_tickSize = 0.05f;
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		_currentVelocity = Vector3.zero;
		IsGrounded = false;
		_isCrouching = false;
		_isSighted = false;
		_isSprinting = false;
		_isGrounded = false;
		_direction = Vector3.forward;
		_currentVelocity = Vector3.zero;
		_history.Clear();
	}

	/// <summary>
	/// Direction and position are always read first. The six flag bits follow in the order
	/// NetMovementServerPlayerOwned.WriteProxyUpdate writes them: sprint, jump, grounded, crouch,
	/// sighted, swim. Updates are dropped when there are no animation inputs or position.x is NaN.
	/// When GetForSave yields no slot, the flag bits are not read.
	/// </summary>
	public void ReadServerUpdate(int time, uLink.BitStream stream, uLink.NetworkMessageInfo info)
	{
		Vector3 direction = stream.ReadVector3();
		Vector3 position = stream.ReadVector3();
		if (_refCache.RenderManager.AnimationInputs == null || float.IsNaN(position.x))
		{
			return;
		}
		NetMovementProxyState forSave = _history.GetForSave(time);
		if (forSave != null)
		{
			_packer.Reset();
			_packer.ReadFromStream(stream);
			forSave.IsSprinting = _packer.ReadBit();
			forSave.RecentJump = _packer.ReadBit();
			forSave.IsGrounded = _packer.ReadBit();
			forSave.IsCrouching = _packer.ReadBit();
			forSave.IsSighted = _packer.ReadBit();
			forSave.IsSwimming = _packer.ReadBit();
			forSave.Position = position;
			forSave.Direction = direction;
		}
	}

	public void UpdateToTick(double EntityTimeFluid)
	{
		// Example: 105.25 splits into tick 105 and fraction 0.25.
		int tick = (int)EntityTimeFluid;
		double frac = EntityTimeFluid - (double)tick;
		// A rotation-locked vehicle seat skips snapshot interpolation entirely.
		if (_refCache.Motor.InsideVehicle != null && _refCache.Motor.InsideVehicle.GetRotationLockLevel() != EVehicleRotationLockLevel.Unrestricted)
		{
			UpdateRenderer();
			return;
		}
		// Treated as usable either when FindTime succeeds or when both neighbouring snapshots
		// exist.
		bool found = _history.FindTime(EntityTimeFluid, out var ch2, out var ch1) || (ch2 != null && ch1 != null);
		// Snaps to the later snapshot when both are the same entry or their times are within
		// 0.0001 ticks, which avoids dividing by a near-zero span.
		if (found && (ch2 == ch1 || Math.Abs(ch2.Time - ch1.Time) < 9.999999747378752E-05))
		{
			_position = ch2.Data.Position;
			_refCache.Transform.position = ch2.Data.Position;
			_direction = ch2.Data.Direction;
			_isCrouching = ch2.Data.IsCrouching;
			_isSighted = ch2.Data.IsSighted;
			_isSprinting = ch2.Data.IsSprinting;
			_isGrounded = ch2.Data.IsGrounded;
		}
		else if (found)
		{
			double span = ((ch2 != ch1) ? (ch2.Time - ch1.Time) : 1.0);
			// Example: moving 1 unit over a 2-tick span gives 1 / (2 × 0.05) = 10 units/s.
			_currentVelocity = (ch2.Data.Position - ch1.Data.Position) / (float)(span * (double)_tickSize);
			// Example: ch1 at tick 104, ch2 at 106 and a time of 105.25 give elapsed 1.25 and t =
			// 0.625.
			double elapsed = (double)tick - ch1.Time + frac;
			float t = (float)(elapsed / span);
			_position = Vector3.Lerp(ch1.Data.Position, ch2.Data.Position, t);
			_direction = Vector3.Lerp(ch1.Data.Direction, ch2.Data.Direction, t);
			// Crouch, sight, sprint and jump come from the earlier snapshot, while grounded and
			// swimming come from the later one.
			_isCrouching = ch1.Data.IsCrouching;
			_isSighted = ch1.Data.IsSighted;
			_isSprinting = ch1.Data.IsSprinting;
			_isGrounded = ch2.Data.IsGrounded;
			_recentJump = ch1.Data.RecentJump;
			_isSwimming = ch2.Data.IsSwimming;
		}
		UpdateRenderer();
	}

	private void UpdateRenderer()
	{
		if (_refCache.Motor.InsideVehicle != null)
		{
			UpdateRendererVehicle();
			return;
		}
		// Near-zero directions keep the transform's current rotation, because LookRotation needs a
		// non-zero vector.
		Quaternion facing = ((!(_direction.sqrMagnitude > 0.001f)) ? _refCache.Transform.rotation : Quaternion.LookRotation(_direction));
		Vector3 eulerAngles = facing.eulerAngles;
		_refCache.Motor.State.IsCrouching = _isCrouching;
		_refCache.Motor.HasSightedWeapon = _isSighted;
		_refCache.Motor.InputControls.Secondary = _isSighted;
		_refCache.Motor.State.IsSprinting = _isSprinting;
		_refCache.Motor.IntegrateSprings(Time.deltaTime);
		_movementOutputs.Position = _position;
		_movementOutputs.AimDirection = Vector3.forward;
		// The body turns only by yaw; pitch is passed on separately.
		_movementOutputs.RenderFacingDirection = Quaternion.AngleAxis(eulerAngles.y, Vector3.up);
		_movementOutputs.RenderUpDownRotation = eulerAngles.x;
		_movementOutputs.CrouchHeight = _refCache.Motor.State.CrouchHeight;
		_movementOutputs.SightedAmount = _refCache.Motor.State.SightedAmount;
		_movementOutputs.Velocity = _currentVelocity;
		_movementOutputs.IsGrounded = _isGrounded;
		_movementOutputs.IsJump = _recentJump;
		_movementOutputs.SprintAmount = _refCache.Motor.State.SprintAmount;
		_movementOutputs.IsInWater = _isSwimming;
		base.transform.position = _position;
		_refCache.RenderManager.UpdateMovementRendererData(_movementOutputs);
	}

	/// <summary>
	/// The seat offset is rotated by the vehicle's rotation and added to its position. In
	/// unrestricted seats the player's yaw is applied relative to the vehicle; in locked seats the
	/// vehicle's rotation is used as the facing. Velocity is reported as zero.
	/// </summary>
	private void UpdateRendererVehicle()
	{
		_refCache.Motor.State.IsCrouching = _isCrouching;
		_refCache.Motor.HasSightedWeapon = _isSighted;
		_refCache.Motor.InputControls.Secondary = _isSighted;
		_refCache.Motor.State.IsSprinting = _isSprinting;
		_refCache.Motor.IntegrateSprings(Time.deltaTime);
		Quaternion facing = Quaternion.LookRotation(_direction);
		Vector3 eulerAngles = facing.eulerAngles;
		Transform vehicleTransform = _refCache.Motor.InsideVehicle.transform;
		Vector3 seatOffset = _refCache.Motor.InsideVehicle.GetSeatOffset();
		Quaternion rotation = vehicleTransform.rotation;
		if (_refCache.Motor.InsideVehicle.GetRotationLockLevel() == EVehicleRotationLockLevel.Unrestricted)
		{
			_movementOutputs.RenderFacingDirection = rotation * Quaternion.AngleAxis(eulerAngles.y, Vector3.up);
			_movementOutputs.RenderUpDownRotation = eulerAngles.x;
		}
		else
		{
			_movementOutputs.RenderFacingDirection = rotation;
			_movementOutputs.RenderUpDownRotation = eulerAngles.x;
		}
		_position = vehicleTransform.position + vehicleTransform.rotation * seatOffset;
		_movementOutputs.IsInWater = false;
		_movementOutputs.Position = _position;
		_movementOutputs.CrouchHeight = _refCache.Motor.State.CrouchHeight;
		_movementOutputs.Velocity = Vector3.zero;
		_movementOutputs.SightedAmount = _refCache.Motor.State.SightedAmount;
		_refCache.RenderManager.UpdateMovementRendererData(_movementOutputs);
	}
}
