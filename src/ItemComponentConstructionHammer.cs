/*
 * Equips a construction hammer and switches the player's construction manager into hammer mode for
 * as long as it is held. On equip it adds itself to the session's pre-simulated components. The
 * server path then picks a target attachment, and the live client tick opens the construction
 * browser and complexity windows. Each client pre-simulation tick moves the proximity check to the
 * player and toggles browser focus from the menu button. It also rotates the proxy ghost on a new
 * secondary press and places the ghost along the camera ray. Teardown removes the registration and
 * calls the manager's Teardown; on the live client it also closes windows and visualisers.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using ParadoxNotion.Design;

[Name("Construction/Construction Hammer")]
public class ItemComponentConstructionHammer : ItemComponentBase, IItemComponentPreSimulated
{
	/// <summary>
	/// When true, the construction manager is told not to allow building in neutral, because
	/// SetAllowInNeutral receives the negation of this flag.
	/// </summary>
	public bool IsRestrictedHammer;

	/// <summary>
	/// Menu button state from the previous owner tick, so that GainFocus fires only on the tick
	/// where the button goes from up to down.
	/// </summary>
	bool _lastMenuButtonDown;

	/// <summary>
	/// Secondary input from the previous owner tick; RotateProxyGhost fires only when Secondary
	/// changes from false to true.
	/// </summary>
	bool _lastSecondary;

	/// <summary>
	/// The edge flags are copied along with the setting, so a button held at clone time is not seen
	/// as a fresh press by the clone.
	/// </summary>
	public override ItemComponentBase Clone()
	{
		ItemComponentConstructionHammer clone = new ItemComponentConstructionHammer();
		clone.IsRestrictedHammer = this.IsRestrictedHammer;
		clone._lastMenuButtonDown = this._lastMenuButtonDown;
		clone._lastSecondary = this._lastSecondary;
		return clone;
	}

	/// <summary>
	/// Copies only the two edge flags; the target's IsRestrictedHammer keeps its own value. Because
	/// the parameter is already typed, the cast check can only catch a null target.
	/// </summary>
	public void CopyTo(ItemComponentConstructionHammer target)
	{
		ItemComponentConstructionHammer typedTarget = target as ItemComponentConstructionHammer;
		if (typedTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentConstructionHammer");
			return;
		}
		typedTarget._lastMenuButtonDown = this._lastMenuButtonDown;
		typedTarget._lastSecondary = this._lastSecondary;
	}

	/// <summary>
	/// Clearing the flags means a button still held on the next owner tick counts as a new press.
	/// </summary>
	public override void Reset()
	{
		this._lastMenuButtonDown = false;
		this._lastSecondary = false;
	}

	/// <summary>
	/// The component writes and reads nothing in either the frequent or the full stream.
	/// </summary>
	public override void WriteFrequent(uLink.BitStream stream)
	{
	}

	public override void ReadFrequent(uLink.BitStream stream)
	{
	}

	public override void WriteFull(uLink.BitStream stream)
	{
	}

	public override void ReadFull(uLink.BitStream stream)
	{
	}

	/// <summary>
	/// Both client sources take the owner path and the server tick takes the server path; any other
	/// execution source does nothing.
	/// </summary>
	public override void InitEquip(EquipSession session)
	{
		switch (session.ExecutionSource)
		{
			case EEventExecutionSource.ReplayTickClient:
			case EEventExecutionSource.StandardTickClient:
				this.EquipOwner(session);
				break;
			case EEventExecutionSource.StandardTickServer:
				this.EquipServer(session);
				break;
		}
	}

	public override void TeardownEquip(EquipSession session)
	{
		switch (session.ExecutionSource)
		{
			case EEventExecutionSource.ReplayTickClient:
			case EEventExecutionSource.StandardTickClient:
				this.TeardownOwner(session);
				break;
			case EEventExecutionSource.StandardTickServer:
				this.TeardownServer(session);
				break;
		}
	}

	/// <summary>
	/// The target identifier is the last hammer identifier when one is set, otherwise the first
	/// browser attachment identifier, so that list must not be empty here.
	/// </summary>
	private void EquipServer(EquipSession session)
	{
		session.PreSimulatedComponents.Add(this);
		var playerConstructionManager = session.Handler.RefCache.PlayerConstructionManager;
		playerConstructionManager.IsHammer = true;
		playerConstructionManager.ConstructionActive = true;
		playerConstructionManager.SetAllowInNeutral(!IsRestrictedHammer);
		
		if (!playerConstructionManager.LastHammerIdentifier.IsEmpty())
		{
			playerConstructionManager.TargetIdentifier = playerConstructionManager.LastHammerIdentifier;
		}
		else
		{
			playerConstructionManager.TargetIdentifier = ConstructionAttachmentManager.Instance.BrowserAttachmentIdentifiers[0];
		}
	}

	/// <summary>
	/// Runs for replay ticks too, but only the standard client tick opens the windows and refreshes
	/// the tooltip, so replaying does not reopen UI.
	/// </summary>
	private void EquipOwner(EquipSession session)
	{
		session.Handler.RefCache.PlayerConstructionManager.ConstructionActive = true;
		session.PreSimulatedComponents.Add(this);
		var playerConstructionManager = session.Handler.RefCache.PlayerConstructionManager;
		playerConstructionManager.IsHammer = true;
		playerConstructionManager.SetAllowInNeutral(!IsRestrictedHammer);
		
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			WindowManager.GetWindow<ConstructionBrowserWindow>().Open();
			WindowManager.GetWindow<ConstructionBrowserComplexityDisplay>().Open();
			playerConstructionManager.UpdateToolTip();
		}
	}

	private void TeardownServer(EquipSession session)
	{
		session.PreSimulatedComponents.Remove(this);
		session.Handler.RefCache.PlayerConstructionManager.Teardown();
	}

	/// <summary>
	/// The manager Teardown and unregistration happen on every client source, while visualiser
	/// shutdown and window closing happen only on the standard client tick.
	/// </summary>
	private void TeardownOwner(EquipSession session)
	{
		session.PreSimulatedComponents.Remove(this);
		session.Handler.RefCache.PlayerConstructionManager.Teardown();

		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			AttachmentProximityManager.Instance.DeActivateAll();
			ConstructionManager.Instance.DisableOwnershipCellVisualisation();
			ConstructionVisibilityIndicator.Instance.SetEnabled(false);
			ConstructionPrefabAnchorpointVisualiser.Instance.DisableAll();

			WindowManager.GetWindow<ConstructionBrowserWindow>().Close();
			WindowManager.GetWindow<ConstructionBrowserComplexityDisplay>().Close();
		}
	}

	/// <summary>
	/// Only client sources update; on the server this registration has no per-tick effect.
	/// </summary>
	public void PreSimulateEquip(float delta, ref InputControls input, EquipSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient || session.ExecutionSource == EEventExecutionSource.ReplayTickClient)
		{
			this.UpdateOwner(delta, ref input, session);
		}
	}

	private void UpdateOwner(float delta, ref InputControls input, EquipSession session)
	{
		AttachmentProximityManager.Instance.SetLocation(session.Handler.transform.position);
		var window = WindowManager.GetWindow<ConstructionBrowserWindow>();

		// While UI input is locked the menu button is not read and _lastMenuButtonDown keeps its
		// old value; a showing browser just loses focus.
		if (!UIFocusManager.Instance.InputLocked)
		{
			bool currentMenuButtonDown = Singleton<GameManager>.Instance.CurrentPlayerInput.GetButton("ConstructionMenu");
			// Focus is held only while the button is held. For example: down with last up gives
			// GainFocus, down again does nothing, and up gives LoseFocus.
			if (!currentMenuButtonDown && window.IsShowing)
			{
				window.LoseFocus();
			}

			if (currentMenuButtonDown && !this._lastMenuButtonDown)
			{
				window.GainFocus();
			}
			this._lastMenuButtonDown = currentMenuButtonDown;
		}
		else if (window.IsShowing)
		{
			window.LoseFocus();
		}

		var playerConstructionManager = session.Handler.RefCache.PlayerConstructionManager;

		// Returning here skips the _lastSecondary update, so it keeps the value from the last tick
		// that had a ghost.
		if (playerConstructionManager.ProxyConstructionPrefab == null)
		{
			return;
		}

		Vector3 origin = CameraManager.Instance.transform.position;
		Vector3 direction = CameraManager.Instance.transform.rotation * Vector3.forward;


		if (input.Secondary && !this._lastSecondary)
		{
			session.Handler.RefCache.PlayerConstructionManager.RotateProxyGhost();
		}


		var perspective = session.Handler.RefCache.PlayerCamera.UpdateCamDataForPerspective(null, true);
		// Distance from the camera to the perspective fire position; for example, a camera at
		// (0,2,0) and a fire position at (0,2,3) give 3.
		float targetDistance = (origin - perspective.FirePositionWorldSpace).magnitude;

		playerConstructionManager.ProxyConstructionPrefab.UpdateGhost(origin, direction, targetDistance);

		// Stored after the rotate check so the next tick compares against this tick's input.
		this._lastSecondary = input.Secondary;
	}
}
