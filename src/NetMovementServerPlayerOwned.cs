/*
 * Server side of a player's movement. UpdateInput hands client input to the motor and sets update
 * flags. On ticked frames it raises the owner and proxy flags when the motor is active, or the
 * time flag otherwise, and it forwards input to any vehicle. Tick advances the motor simulation.
 * WriteProxyUpdate packs aim direction, position and six flag bits in the order NetMovementProxy
 * reads them. WriteOwnerUpdate sends position and velocity. Each Write clears its own flag.
 */
using UnityEngine;

public class NetMovementServerPlayerOwned : NetworkEntityComponentBase
{
	public class ServerOwnedState
	{
		public Vector3 Position;

		public Vector3 Velocity;

		public bool IsFirstPerson;

		public bool IsSighted;

		public bool IsCrouching;
	}

	public class ClientOwnedState
	{
		public InputControls InputControls;
	}

	private EntityReferenceCache _refCache;

	public bool NeedsOwnerUpdate;

	public bool NeedsProxyUpdate;

	private BitPacker _bitPacker;

	public bool NeedsTimeUpdate;

	public NetMovementServerPlayerOwned()
	{
		NeedsOwnerUpdate = true;
	}

	private void Awake()
	{
		_bitPacker = new BitPacker();
		_refCache = base.gameObject.GetComponentByInterface<EntityReferenceCache>();
		NeedsOwnerUpdate = false;
		NeedsProxyUpdate = false;
	}

	public void WriteProxyUpdate(uLink.BitStream stream)
	{
		// The aim direction goes first; the proxy reads it as Direction.
		stream.WriteVector3(_refCache.PlayerCamera.SimData.FireRotationWorldSpace * Vector3.forward);
		stream.WriteVector3(_refCache.Transform.position);
		_bitPacker.Reset();
		_bitPacker.WriteBit(_refCache.Motor.State.IsSprinting);
		// The current Jump input is sent, and the proxy reads it as RecentJump.
		_bitPacker.WriteBit(_refCache.Motor.InputControls.Jump);
		_bitPacker.WriteBit(_refCache.Motor.IsGrounded);
		_bitPacker.WriteBit(_refCache.Motor.State.IsCrouching);
		_bitPacker.WriteBit(_refCache.Motor.HasSightedWeapon && _refCache.Motor.State.SightedState);
		_bitPacker.WriteBit(_refCache.Motor.State.IsInWater);
		_bitPacker.WriteToStream(stream);
		NeedsProxyUpdate = false;
	}

	/// <summary>
	/// Writes into the caller's packer, which the caller must write to the stream afterwards. The
	/// bit order is crouching, first-person, then sighted.
	/// </summary>
	public void WriteOwnerFlags(BitPacker packer)
	{
		packer.WriteBit(_refCache.Motor.State.IsCrouching);
		packer.WriteBit(_refCache.Motor.State.Perspective == EPerspective.FirstPerson);
		packer.WriteBit(_refCache.Motor.HasSightedWeapon && _refCache.Motor.State.SightedState);
	}

	public void WriteOwnerUpdate(uLink.BitStream stream)
	{
		stream.WriteVector3(_refCache.Transform.position);
		stream.WriteVector3(_refCache.Motor.CurrentVelocity);
		NeedsOwnerUpdate = false;
	}

	public void UpdateInput(bool hasTicked, ref InputControls input)
	{
		_refCache.Motor.InputControls = input;
		if (_refCache.Motor.MotorActive())
		{
			// These are plain assignments, so a frame without a tick clears a flag that has not
			// yet been written.
			NeedsOwnerUpdate = hasTicked;
			NeedsProxyUpdate = hasTicked;
		}
		else
		{
			NeedsTimeUpdate = hasTicked;
		}
		if (_refCache.Motor.InsideVehicle != null)
		{
			_refCache.Motor.InsideVehicle.SendInput(ref input);
		}
	}

	public void Tick(float tickSize)
	{
		_refCache.Motor.Simulate(tickSize);
	}
}
