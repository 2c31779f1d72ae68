/*
 * Server side of a single door. A use event toggles the door after authority and ownership-stake
 * checks, and each state change is broadcast to other peers as a buffered DOP RPC. When a close
 * finishes, the door is checked for obstruction and reopened if blocked. IsOpen changes only in
 * FinishMove.
 */
using System;
using Oxide.Core;
using uLink;
using UnityEngine;
using UnityEngine.Events;

public class DoorSingleServer : DoorSingle
{
	private BaseUsableDevice _usable;
	public uLink.NetworkPlayer? LastUsedBy;
	public Vector3 DoorCheckScale = Vector3.one;

	protected virtual void Awake()
	{
		this._usable = base.GetComponent<BaseUsableDevice>();
		BaseUsableDevice usable = this._usable;
		usable.OnBeginUseEvent = (UnityAction<WorldItemInteractServer>)Delegate.Combine(usable.OnBeginUseEvent, new UnityAction<WorldItemInteractServer>(this.OnBeginUseEvent));
	}

	protected override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		this.LastUsedBy = null;
	}

	protected virtual void OnBeginUseEvent(WorldItemInteractServer usedBy)
	{
		if (!base.HasAuthority(usedBy.Owner))
		{
			return;
		}
		OwnershipStakeServer ownerStake = Singleton<ConstructionManager>.Instance.GetOwnerStake(base.transform.position);
		// When there is no stake at the door's position, the authorization check is skipped.
		if (ownerStake != null && !ownerStake.IsDoorAuthorized(usedBy.OwnerIdentity, true))
		{
			Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Not Authorized", usedBy.Owner);
			return;
		}
		this.LastUsedBy = new uLink.NetworkPlayer?(usedBy.Owner);
		// IsOpen still holds the value from before the swing here, so a use during an opening
		// swing starts the opening again.
		base.SetState(!this.IsOpen);
	}

	protected override void OnStateSet(bool open)
	{
		// Removing earlier buffered DOP calls leaves only the latest state for players who join
		// later.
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
			// A blocked close alerts the last user and swings the door back open; the hook below
			// still fires.
			if (!PhysicsHelpers.IsDoorBlocked(this.DoorCollider, this.DoorCheckScale))
			{
				this.DoorCollider.enabled = true;
				this.IsOpen = false;
			}
			else
			{
				this.SendObstructedNotification();
				base.SetState(true);
			}
		}
		else
		{
			this.DoorCollider.enabled = false;
			this.IsOpen = true;
		}
		Interface.CallHook("IOnSingleDoorUsed", this);
	}
}
