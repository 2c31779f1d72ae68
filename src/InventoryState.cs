/*
 * Asset listing slot, item and count entries. GiveItemsTo creates and places those items in an
 * inventory, and ResolveProxyReferences swaps the item assets for their resolved versions.
 */
using System.Collections.Generic;
using UnityEngine;
using uLink;

[System.Serializable]
[SDKScript(Full = true)]
[CreateAssetMenu(menuName = "Items/Inventory State")]
public class InventoryState : ScriptableObject, IProxyResolutionCallback {
	[System.Serializable]
	public class SlotState
	{
		public int Slot;
		public ItemGeneratorAsset Item;
		public int Count = 1;
	}

	public List<SlotState> State = new List<SlotState>();

	public void GiveItemsTo(Inventory storage, bool playerGearFirst = false)
	{
		// Sync is suspended around the whole batch and resumed once at the end.
		storage.SuspendSync();
		for (int i = 0; i < State.Count; i++)
		{
			var state = State[i];
			var itemCount = state.Count;
			var itemGen = state.Item;
			var itemObj = GlobalItemManager.Instance.CreateItem(itemGen, itemCount);
			var storeCom = itemObj.GetComponent<ItemComponentAmmoStorage>(false);
			if (storeCom != null)
			{
				// Items with ammo storage are handed out fully loaded.
				storeCom.CurrentAmmo = storeCom.MaxAmmo;
				storeCom.Invalidate(itemObj, false);
			}

			// With playerGearFirst, the player gear range is tried first. Only if that fails is
			// the item placed from state.Slot upward.
			if (playerGearFirst && storage.GiveItemServer(itemObj, (int) InventoryModelUtilities.EGenericInventorySlotType.PlayerGear_First, (int) InventoryModelUtilities.EGenericInventorySlotType.PlayerGear_End, true))
			{
				continue;
			}

			storage.GiveItemServer(itemObj, state.Slot, int.MaxValue, true);
		}
		storage.ResumeSync();

	}

	public void ResolveProxyReferences()
	{
		// Null entries are logged and left in place rather than removed.
		for (int i = State.Count - 1; i >= 0; i--)
		{
			if (State[i] == null || State[i].Item == null)
			{
				// Can be null if we have a bad setup
				Debug.LogError("InventoryState contained null item at index " + i);
				continue;
			}

			State[i].Item = (ItemGeneratorAsset) Singleton<RuntimeHurtDB>.Instance.ResolveProxy(State[i].Item);
		}
	}
}
