/*
 * Server logic for a garage door that toggles on use. A use is accepted only from a player with
 * authority, and also with door authorization where an ownership stake covers the spot. The user
 * is remembered so an obstruction alert can reach them. Each state change goes to clients as a
 * buffered DOP RPC carrying the new state and server time, and a close that finishes on a blocked
 * door reopens it instead.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using Oxide.Core;

public class GarageDoorServer : GarageDoor
{
	private void Awake()
	{
		this._usable = base.GetComponent<BaseUsableDevice>();
		BaseUsableDevice usable = this._usable;
		usable.OnBeginUseEvent = (UnityAction<WorldItemInteractServer>)Delegate.Combine(usable.OnBeginUseEvent, new UnityAction<WorldItemInteractServer>(this.OnBeginUseEvent));
	}

	public override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		this.LastUsedBy = null;
	}

	private void OnBeginUseEvent(WorldItemInteractServer usedBy)
	{
		if (!this.HasAuthority(usedBy.Owner))
		{
			return;
		}
		OwnershipStakeServer ownerStake = ConstructionManager.Instance.GetOwnerStake(base.transform.position);
		if (ownerStake != null && !ownerStake.IsDoorAuthorized(usedBy.OwnerIdentity, true))
		{
			AlertManager.Instance.GenericTextNotificationServer("Alerts/Not Authorized", usedBy.Owner);
			return;
		}
		this.LastUsedBy = new uLink.NetworkPlayer?(usedBy.Owner);
		this.SetState(!this.IsOpen);
	}

	protected override void OnStateSet(bool open)
	{
		// Removing the earlier buffered DOP means late joiners receive only the current state.
		this.RemoveRPCsByName("DOP");
		base.RPC("DOP", uLink.RPCMode.OthersBuffered, new object[]
		{
			open,
			uLink.NetworkTime.serverTime
		});
	}

	private void SendObstructedNotification()
	{
		if (this.LastUsedBy == null)
		{
			return;
		}
		AlertManager.Instance.GenericTextNotificationServer("Alerts/Door Obstructed", this.LastUsedBy.GetValueOrDefault());
	}

	protected override void FinishMove(bool open)
	{
		if (!open)
		{
			if (PhysicsHelpers.IsDoorBlocked(this.DoorCollider, this.DoorCheckScale))
			{
				this.SendObstructedNotification();
				this.SetState(true);
			}
			else
			{
				this.DoorCollider.enabled = true;
				this.IsOpen = false;
			}
		}
		else
		{
			this.DoorCollider.enabled = false;
			this.IsOpen = true;
		}
		// The hook runs after every finished move, including one that reopens a blocked door.
		Interface.CallHook("IOnGarageDoorUsed", new object[]
		{
			this
		});
	}

	private BaseUsableDevice _usable;

	public uLink.NetworkPlayer? LastUsedBy;

	public Vector3 DoorCheckScale = Vector3.one;
}
