/*
 * Server side of the double door, following the same flow as the single door. An authorized use
 * toggles it, and OnStateSet rebroadcasts a buffered DOP with the server time. FinishMove confirms
 * a close only when the opening is clear, then calls the Oxide hook "IOnDoubleDoorUsed".
 */
using System;
using Oxide.Core;
using uLink;
using UnityEngine;
using UnityEngine.Events;

public class DoubleDoorServer : DoubleDoor
{
	private BaseUsableDevice _usable;
	public uLink.NetworkPlayer? LastUsedBy;
	public Vector3 DoorCheckScale = Vector3.one;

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
		// Users who fail HasAuthority are ignored without any alert.
		if (!base.HasAuthority(usedBy.Owner))
		{
			return;
		}
		OwnershipStakeServer ownerStake = Singleton<ConstructionManager>.Instance.GetOwnerStake(base.transform.position);
		if (ownerStake != null && !ownerStake.IsDoorAuthorized(usedBy.OwnerIdentity, true))
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Not Authorized", usedBy.Owner);
			return;
		}
		// Recorded so that an obstructed close can alert the player who last used the door.
		this.LastUsedBy = new uLink.NetworkPlayer?(usedBy.Owner);
		this.SetState(!this.IsOpen);
	}

	protected override void OnStateSet(bool open)
	{
		// Old buffered DOP calls are removed first, so players who join later receive only the
		// newest state.
		base.RemoveRPCsByName("DOP");
		base.RPC("DOP", uLink.RPCMode.OthersBuffered, new object[]
		{
			open,
			NetworkTime.serverTime
		});
	}

	private void SendObstructedNotification()
	{
		if (this.LastUsedBy == null)
		{
			return;
		}
		Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Door Obstructed", this.LastUsedBy.Value);
	}

	protected override void FinishMove(bool open)
	{
		if (!open)
		{
			if (!PhysicsHelpers.IsDoorBlocked(this.DoorCollider, this.DoorCheckScale))
			{
				// IsOpen becomes false only here, after the obstruction check passes. A blocked
				// door keeps IsOpen true and swings open again.
				this.DoorCollider.enabled = true;
				this.IsOpen = false;
			}
			else
			{
				this.SendObstructedNotification();
				this.SetState(true);
			}
		}
		else
		{
			this.DoorCollider.enabled = false;
			this.IsOpen = true;
		}
		Interface.CallHook("IOnDoubleDoorUsed", this);
	}
}
