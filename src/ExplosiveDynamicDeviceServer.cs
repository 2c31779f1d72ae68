/*
 * Server explosive that detonates, and removes itself, as soon as any player begins using its
 * BaseUsableDevice; Awake appends the handler to the device's begin-use event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(BaseUsableDevice))]
public class ExplosiveDynamicDeviceServer : ExplosiveDynamicServer
{
	private void Awake()
	{
		base.Awake();
		this._usable = base.GetComponent<BaseUsableDevice>();
		BaseUsableDevice usable = this._usable;
		usable.OnBeginUseEvent = (UnityAction<WorldItemInteractServer>)Delegate.Combine(usable.OnBeginUseEvent, new UnityAction<WorldItemInteractServer>(this.StartUse));
	}

	public void StartUse(WorldItemInteractServer usedBy)
	{
		this.Explode();
	}

	private BaseUsableDevice _usable;
}
