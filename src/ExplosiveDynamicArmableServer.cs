/*
 * Adds a hold-to-use arm and disarm action to a server explosive. Beginning a use on the
 * BaseUsableDevice schedules the action ArmDiffuseTime seconds ahead, and ending the use cancels
 * it. CustomUpdate, driven each frame by the base Update, performs the action once the deadline
 * passes: arming starts the base countdown, and disarming refunds an item to the current user and
 * removes the explosive. Display data is pushed to the device after each schedule change so
 * clients can show hold progress.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BaseUsableDevice))]
public class ExplosiveDynamicArmableServer : ExplosiveDynamicServer
{
	private void Awake()
	{
		base.Awake();
		this._usable = base.GetComponent<BaseUsableDevice>();
		BaseUsableDevice usable = this._usable;
		// Delegate.Combine appends this handler to any already registered instead of replacing
		// them.
		usable.OnBeginUseEvent = (UnityAction<WorldItemInteractServer>)Delegate.Combine(usable.OnBeginUseEvent, new UnityAction<WorldItemInteractServer>(this.StartUse));
		BaseUsableDevice usable2 = this._usable;
		usable2.OnEndUseEvent = (UnityAction<WorldItemInteractServer>)Delegate.Combine(usable2.OnEndUseEvent, new UnityAction<WorldItemInteractServer>(this.EndUse));
	}

	public override void OnNetInstantiate()
	{
		base.OnNetInstantiate();
		this._actionTime = -1f;
		this.UpdateInteractDisplayData();
	}

	protected override void CustomUpdate(float time)
	{
		if (this._actionTime > 0f && this._actionTime < time)
		{
			if (this.IsArmed)
			{
				this.DiffuseServer();
			}
			else
			{
				this.ArmServer();
			}
			this._actionTime = -1f;
		}
	}

	private void DiffuseServer()
	{
		WorldItemInteractServer currentUser = this._usable.GetCurrentUser();
		if (currentUser == null)
		{
			return;
		}
		if (this.RefundItem != null)
		{
			GlobalItemManager.Instance.GiveItem(this.RefundItem, this.RefundCount, currentUser.GetComponent<Inventory>());
		}
		HNetworkManager.Instance.NetDestroy(base.networkView);
		// Marking it exploded keeps the base Update from detonating it while it is being removed.
		this._hasExploded = true;
	}

	public void StartUse(WorldItemInteractServer usedBy)
	{
		this._actionTime = Time.time + this.ArmDiffuseTime;
		this.UpdateInteractDisplayData();
	}

	public void EndUse(WorldItemInteractServer usedBy)
	{
		this._actionTime = -1f;
		this.UpdateInteractDisplayData();
	}

	private void UpdateInteractDisplayData()
	{
		this._usable.DisplayData.InteractionVerb = ((!this.IsArmed) ? EInteractionVerb.Arm : EInteractionVerb.Diffuse);
		this._usable.DisplayData.HoldEndTime = this._actionTime;
		// HoldStartTime is -1 while idle, otherwise the current time paired with the scheduled
		// end.
		this._usable.DisplayData.HoldStartTime = ((this._actionTime <= 0f) ? -1f : Time.time);
		this._usable.DisplayData.HoldToUse = true;
		this._usable.SyncDisplayData(false);
	}

	private BaseUsableDevice _usable;

	public float ArmDiffuseTime = 5f;

	public ItemGeneratorAsset RefundItem;

	public int RefundCount;

	private float _actionTime = -1f;
}
