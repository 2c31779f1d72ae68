/*
 * Server-only trigger that, when a player enters, picks one random InventoryState, clears part of
 * their storage by ClearType and gives the state's items. A shared cooldown, counted down by
 * SlowUpdate, then blocks every collider until it reaches 0.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

[SDKScript]
[StripComponentOnClient]
public class SetInventoryStateTrigger : SlowUpdaterRefTracked<SetInventoryStateTrigger>, IProxyResolutionCallback
{
	public EInventoryClearType ClearType;
	/// <summary>
	/// A negative cooldown never blocks, since only values above 0 are checked.
	/// </summary>
	public float Cooldown = -1;
	public List<InventoryState> States;

	float _currentCooldown;

	public void OnTriggerEnter(Collider hitCollider)
	{
		if (uLink.Network.isServer)
		{
			if (hitCollider.transform.parent == null)
			{
				return;
			}

			// The cooldown is shared, so one entry blocks all players.
			if (_currentCooldown > 0)
			{
				return;
			}

			var playerStatManager = PlayerStatManager.GetByTransform(hitCollider.transform.parent);
			if (playerStatManager != null)
			{
				var state = ArrayExtensions.Random(States);

				// Clearing and giving happen inside one suspended sync.
				playerStatManager.RefCache.Storage.SuspendSync();
				switch (ClearType)
				{
					case EInventoryClearType.All:
						InventoryUtilities.ClearItems(playerStatManager.RefCache.Storage, true, 0, 500);
						break;
					case EInventoryClearType.AllButGear:
						// These two ranges lie on either side of the gear range that GearOnly
						// clears.
						InventoryUtilities.ClearItems(playerStatManager.RefCache.Storage, true, 0, 7);
						InventoryUtilities.ClearItems(playerStatManager.RefCache.Storage, true, 15, 500);
						break;
					case EInventoryClearType.GearOnly:
						InventoryUtilities.ClearItems(playerStatManager.RefCache.Storage, true, 8, 15);
						break;
					case EInventoryClearType.HotbarOnly:
						InventoryUtilities.ClearItems(playerStatManager.RefCache.Storage, true, 0, 7);
						break;
					case EInventoryClearType.GivenItemsOnly:
						// Removes every item of each type the state will give, so they are
						// replaced rather than stacked.
						for (int i = 0; i < state.State.Count; i++)
						{
							InventoryUtilities.RemoveAllOfItem(playerStatManager.RefCache.Storage, state.State[i].Item);
						}
						break;
				}
				state.GiveItemsTo(playerStatManager.RefCache.Storage);
				playerStatManager.RefCache.Storage.ResumeSync();
			}

			// Restarts after any collider with a parent enters, whether or not it is a player.
			_currentCooldown = Cooldown;
		}
	}

	public override float SlowUpdate(float tickSizes)
	{
		_currentCooldown -= tickSizes;
		// Cooldown 5 with ticks of 2 gives 3, 1, then 0.
		_currentCooldown = Mathf.Max(0, _currentCooldown);
		return 0;
	}

	public void ResolveProxyReferences()
	{
		for (int i = 0; i < States.Count; i++)
		{
			States[i] = (InventoryState) Singleton<RuntimeHurtDB>.Instance.ResolveProxy(States[i]);
			// Each state is first swapped for its resolved object, then its own references are
			// resolved.
			Singleton<RuntimeHurtDB>.Instance.ResolveProxyReferencesForObject(States[i]);
		}
	}
}
