/*
 * Equips a single placeable construction prefab held as an item. Equip always registers it for
 * pre-simulation. The server then points the construction manager's target at the held
 * attachment's identifier, and the live client sets non-hammer mode, refreshes the tooltip and
 * opens the complexity display. On each standard client tick, once a proxy ghost exists, it
 * rotates the ghost on a new secondary press and places it along the camera ray. Destroying the
 * item removes the "Construction" alert.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Construction/Construction Prefab")]
public class ItemComponentConstructionPrefab : ItemComponentBase, IItemComponentPreSimulated, IItemUpdateSubscriber
{
	/// <summary>
	/// The attachment this item places; the server equip path reads its identifier.
	/// </summary>
	public ConstructionAttachmentBase ConstructionItem;

	private bool _lastSecondary;

	/// <summary>
	/// Clone assigns ConstructionItem directly, whereas CopyTo passes it through TryClone.
	/// </summary>
	public override ItemComponentBase Clone()
	{
		ItemComponentConstructionPrefab clone = new ItemComponentConstructionPrefab();
		clone.ConstructionItem = this.ConstructionItem;
		clone._lastSecondary = this._lastSecondary;
		return clone;
	}

	public void CopyTo(ItemComponentConstructionPrefab target)
	{
		ItemComponentConstructionPrefab typedTarget = target as ItemComponentConstructionPrefab;
		if (typedTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentConstructionPrefab");
			return;
		}
		typedTarget.ConstructionItem = this.ConstructionItem.TryClone<ConstructionAttachmentBase>();
		typedTarget._lastSecondary = this._lastSecondary;
	}

	public override void Reset()
	{
		this.ConstructionItem = null;
		this._lastSecondary = false;
	}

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
	/// Registration happens for every execution source, including replay, although only the
	/// standard client tick does anything in PreSimulateEquip.
	/// </summary>
	public override void InitEquip(EquipSession session)
	{
		session.PreSimulatedComponents.Add(this);

		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			session.Handler.RefCache.PlayerConstructionManager.ConstructionActive = true;
			var playerConstructionManager = session.Handler.RefCache.PlayerConstructionManager;
			playerConstructionManager.IsHammer = false;
			playerConstructionManager.UpdateToolTip();
			WindowManager.GetWindow<ConstructionBrowserComplexityDisplay>().Open();
		}
		
		// Only the server sets TargetIdentifier, taking it from ConstructionItem rather than from
		// a stored hammer identifier.
		if (session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			session.Handler.RefCache.PlayerConstructionManager.ConstructionActive = true;
			session.Handler.RefCache.PlayerConstructionManager.TargetIdentifier = this.ConstructionItem.GetIdentifier();
			var playerConstructionManager = session.Handler.RefCache.PlayerConstructionManager;
			playerConstructionManager.IsHammer = false;
		}
	}

	/// <summary>
	/// Removal from the pre-simulated list happens before the dispatch, whatever the source.
	/// </summary>
	public override void TeardownEquip(EquipSession session)
	{
		session.PreSimulatedComponents.Remove(this);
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

	private void TeardownServer(EquipSession session)
	{
		// The server path checks the manager for null before calling Teardown; the owner path does
		// not.
		if (session.Handler.RefCache.PlayerConstructionManager != null)
		{
			session.Handler.RefCache.PlayerConstructionManager.Teardown();
		}
	}

	/// <summary>
	/// Runs for replay as well as standard client ticks, so the complexity display and the
	/// visualisers are cleared in both.
	/// </summary>
	private void TeardownOwner(EquipSession session)
	{
		session.Handler.RefCache.PlayerConstructionManager.Teardown();
		WindowManager.GetWindow<ConstructionBrowserComplexityDisplay>().Close();
		AttachmentProximityManager.Instance.DeActivateAll();
		ConstructionManager.Instance.DisableOwnershipCellVisualisation();
		ConstructionVisibilityIndicator.Instance.SetEnabled(false);
		ConstructionPrefabAnchorpointVisualiser.Instance.DisableAll();
	}

	public void PreSimulateEquip(float delta, ref InputControls input, EquipSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			this.UpdateOwner(ref input, session);
		}
	}

	/// <summary>
	/// Same ghost update as the hammer, but without the menu focus handling, and proximity is
	/// updated only once a proxy exists.
	/// </summary>
	private void UpdateOwner(ref InputControls input, EquipSession session)
	{
		var playerConstructionManager = session.Handler.RefCache.PlayerConstructionManager;
		if (playerConstructionManager.ProxyConstructionPrefab == null)
		{
			return;
		}

		var constructionPrefabProxy = playerConstructionManager.ProxyConstructionPrefab;
		AttachmentProximityManager.Instance.SetLocation(session.Handler.transform.position);

		Vector3 origin = CameraManager.Instance.transform.position;
		Vector3 direction = CameraManager.Instance.transform.rotation * Vector3.forward;


		if (input.Secondary && !this._lastSecondary)
		{
			playerConstructionManager.RotateProxyGhost();
		}


		var perspective = session.Handler.RefCache.PlayerCamera.UpdateCamDataForPerspective(null, true);
		// Camera-to-fire-position distance, passed to UpdateGhost as the placement distance.
		float targetDistance = (origin - perspective.FirePositionWorldSpace).magnitude;

		constructionPrefabProxy.UpdateGhost(origin, direction, targetDistance);

		// Kept after the rotate check so a held Secondary rotates only once.
		this._lastSecondary = input.Secondary;
	}

	public void ItemUpdated(ItemObject item)
	{
		
	}

	/// <summary>
	/// Removes the alert keyed "Construction" when the item is destroyed.
	/// </summary>
	public void ItemDestroyed(ItemObject item)
	{
		AlertPanelManager.Instance.RemoveAlert("Construction");
	}
}
