/*
 * Item component that lets an item hold up to five sub-items, one per slot, with each slot's rules
 * read from a StorageConfig. Items go in through GiveItem, which on the server hands a replaced
 * occupant back to an inventory, and they come out through UnloadContents, which is also the
 * Dismantle menu action. Equip and gear sessions are forwarded to nested items in slots marked
 * EquipGearInSlot, and the session's EffectiveItem is put back afterwards. Only the frequent
 * stream carries state: one presence bit per slot, followed by the item IDs of the occupied slots.
 * PurgeUnpopulatedItems and EnsureChildrenNonProxyItems walk nested storages recursively.
 */
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;
using Network = uLink.Network;

[Name("Internal/Sub-Item Storage")]
[AOTSerializer(Remove = true)]
[AOTReset(Remove = true)]
public class ItemComponentItemStorage : ItemComponentBase, IItemAppearanceModifyingComponent, IItemComponentComparable
{
	private const int MAX_ITEMS = 5;

	[HideInInspector]
	public StorageConfig StorageConfig;

	[NonSerialized]
	public ItemObject[] NestedItems = new ItemObject[5];

	/// <summary>
	/// Empties every slot instead of throwing as the base Reset does.
	/// </summary>
	public override void Reset()
	{
		for (int i = 0; i < NestedItems.Length; i++)
		{
			NestedItems[i] = null;
		}
	}

	public override void Awake(ItemObject item, bool firstCreation)
	{
		base.Awake(item, firstCreation);
		// Uses the storage config from the item's ItemComponentHasStorage, or the default config
		// from the asset reference list when that config is null.
		StorageConfig = (item.GetComponent<ItemComponentHasStorage>(false).StorageConfig ?? Singleton<RuntimeAssetManager>.Instance.RefList.DefaultStorageConfig);
	}

	/// <summary>
	/// Returns true when any slot allows putting and accepts the item; it does not check whether
	/// that slot is already occupied.
	/// </summary>
	public virtual bool CanAcceptItem(ItemObject item)
	{
		for (int i = 0; i < 5; i++)
		{
			StorageSlotConfig slot = StorageConfig.GetSlot(i);
			if (slot.CanPut && slot.CheckCompatability(item))
			{
				return true;
			}
		}
		return false;
	}

	public virtual bool GiveItem(ItemObject item, ItemObject parent, bool force = false)
	{
		// Slots are tried in order from 0 to 4, and the first one that accepts the item wins even
		// if it is occupied. For example, if slot 0 holds A and is compatible, a new item replaces
		// A there rather than going into an empty slot 1.
		for (int i = 0; i < 5; i++)
		{
			if (GiveItem(item, parent, i, force))
			{
				return true;
			}
		}
		return false;
	}

	public virtual bool GiveItem(ItemObject item, ItemObject parent, int slot, bool force = false)
	{
		StorageSlotConfig storageSlotConfig = StorageConfig.GetSlot(slot);
		// force skips the CanPut check but never the compatibility check.
		if (storageSlotConfig.CheckCompatability(item) && (storageSlotConfig.CanPut || force))
		{
			// The item's container is read before anything moves, so a replaced occupant can be
			// sent back to where the new item came from.
			Inventory container = item.GetContainer();
			ItemObject itemObject = NestedItems[slot];
			// The parent is unequipped before its contents change.
			parent.ForceUnEquip();
			NestedItems[slot] = item;
			if (storageSlotConfig.EquipGearInSlot)
			{
				ItemComponentItemMask itemMask = item.GetComponent<ItemComponentItemMask>(false);
				ItemComponentMaskStorage maskStorage = parent.GetComponent<ItemComponentMaskStorage>(false);
				// The mask is applied only when the item has a mask, the parent has mask storage,
				// and CanApplyToItem allows it.
				if (itemMask != null && maskStorage != null && itemMask.CanApplyToItem(parent, item, out var _))
				{
					itemMask.ApplyToItem(parent, item);
				}
			}
			// forceReEquip is true so that the parent is re-equipped with its new contents.
			Invalidate(parent, true);
			item.InvalidateStorage();
			// Only the server moves the replaced occupant. It goes to the new item's original
			// container, or otherwise to the new item's current container.
			if (Network.isServer && itemObject != null)
			{
				if (container != null)
				{
					Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(itemObject, container);
				}
				else if (item.GetContainer() != null)
				{
					Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(itemObject, item.GetContainer());
				}
			}
			return true;
		}
		return false;
	}

	public void UnloadContents(ItemObject parent)
	{
		parent.ForceUnEquip();
		for (int i = 0; i < 5; i++)
		{
			StorageSlotConfig slot = StorageConfig.GetSlot(i);
			ItemObject itemObject = NestedItems[i];
			// Slots that are empty or do not allow taking are skipped.
			if (itemObject == null || !slot.CanTake)
			{
				continue;
			}
			if (parent.GetContainer().GiveItemServer(itemObject, 0, int.MaxValue, false, false))
			{
				// A slot is cleared only when its item was successfully given to the parent's
				// container; items that could not be given stay in place.
				NestedItems[i] = null;
			}
		}
		Invalidate(parent, true);
		parent.InvalidateStorage();
	}

	public override void InitEquip(EquipSession session)
	{
		// EffectiveItem is restored after the loop, so whatever the nested items set it to does
		// not outlast this call.
		ItemObject effectiveItem = session.EffectiveItem;
		base.InitEquip(session);
		for (int i = 0; i < NestedItems.Length; i++)
		{
			if (NestedItems[i] != null && StorageConfig.GetSlot(i).EquipGearInSlot)
			{
				NestedItems[i].InitEquip(session);
			}
		}
		session.EffectiveItem = effectiveItem;
	}

	public override void TeardownEquip(EquipSession session)
	{
		ItemObject effectiveItem = session.EffectiveItem;
		base.TeardownEquip(session);
		for (int i = 0; i < NestedItems.Length; i++)
		{
			if (NestedItems[i] != null && StorageConfig.GetSlot(i).EquipGearInSlot)
			{
				NestedItems[i].TeardownEquip(session);
			}
		}
		session.EffectiveItem = effectiveItem;
	}

	public override void InitGear(GearSession session)
	{
		ItemObject effectiveItem = session.EffectiveItem;
		base.InitGear(session);
		for (int i = 0; i < NestedItems.Length; i++)
		{
			if (NestedItems[i] != null && StorageConfig.GetSlot(i).EquipGearInSlot)
			{
				NestedItems[i].InitGear(session);
			}
		}
		session.EffectiveItem = effectiveItem;
	}

	public override void TeardownGear(GearSession session)
	{
		ItemObject effectiveItem = session.EffectiveItem;
		base.TeardownGear(session);
		for (int i = 0; i < NestedItems.Length; i++)
		{
			if (NestedItems[i] != null && StorageConfig.GetSlot(i).EquipGearInSlot)
			{
				NestedItems[i].TeardownGear(session);
			}
		}
		session.EffectiveItem = effectiveItem;
	}

	/// <summary>
	/// Moves every nested item to the new container, so the contents follow their parent item.
	/// </summary>
	public void ChangeContainer(Inventory storable)
	{
		for (int i = 0; i < NestedItems.Length; i++)
		{
			if (!(NestedItems[i] == null))
			{
				NestedItems[i].ChangeContainer(storable);
			}
		}
	}

	/// <summary>
	/// Encoding example: slots [A, null, B, null, null] produce the bits 1, 0, 1, 0, 0, then A's
	/// ID, then B's ID. ReadFrequent reads them back in the same order.
	/// </summary>
	public override void WriteFrequent(BitStream stream)
	{
		BitPacker bp = new BitPacker();
		for (int j = 0; j < NestedItems.Length; j++)
		{
			ItemObject itemObject = NestedItems[j];
			bp.WriteBit(itemObject != null);
		}
		bp.WriteToStream(stream);
		for (int i = 0; i < NestedItems.Length; i++)
		{
			ItemObject nestedItem = NestedItems[i];
			if (!(nestedItem == null))
			{
				stream.WriteInt32(nestedItem.ItemId);
			}
		}
	}

	public override void ReadFrequent(BitStream stream)
	{
		BitPacker bitPacker = new BitPacker();
		bitPacker.ReadFromStream(stream);
		for (int i = 0; i < NestedItems.Length; i++)
		{
			if (bitPacker.ReadBit())
			{
				NestedItems[i] = Singleton<GlobalItemManager>.Instance.GetItem(stream.ReadInt32(), true);
			}
			else
			{
				// Any slot whose bit is clear is emptied, so the local slots end up exactly
				// matching the stream.
				NestedItems[i] = null;
			}
		}
	}

	/// <summary>
	/// The full stream carries nothing for this component; both full methods are empty.
	/// </summary>
	public override void ReadFull(BitStream stream)
	{
	}

	public override void WriteFull(BitStream stream)
	{
	}

	/// <summary>
	/// Removes nested items that have no Generator. For items that do have one, it recurses into
	/// their own sub-item storage.
	/// </summary>
	public void PurgeUnpopulatedItems()
	{
		for (int i = 0; i < NestedItems.Length; i++)
		{
			ItemObject itemObject = NestedItems[i];
			if (itemObject != null)
			{
				if ((bool)itemObject.Generator)
				{
					ItemComponentItemStorage nestedStorage = itemObject.GetComponent<ItemComponentItemStorage>(false);
					if (nestedStorage != null)
					{
						nestedStorage.PurgeUnpopulatedItems();
					}
				}
				else
				{
					NestedItems[i] = null;
				}
			}
		}
	}

	private void OpenInspectionWindow(ItemObject target)
	{
		EntityReferenceCache focusedPlayerReferenceCache = Singleton<GameManager>.Instance.FocusedPlayerReferenceCache;
		// Returns silently when there is no focused player, no equip handler owner, or no
		// inspection device.
		if (focusedPlayerReferenceCache == null || focusedPlayerReferenceCache.EquipHandlerOwner == null || focusedPlayerReferenceCache.EquipHandlerOwner.ItemInspectionDevice == null)
		{
			return;
		}
		ItemInspectionWindow window = WindowManager.GetWindow<ItemInspectionWindow>(false);
		// The inspection device is used first, and the window's target is set after that.
		focusedPlayerReferenceCache.InteractClient.TouchAndUse(focusedPlayerReferenceCache.EquipHandlerOwner.ItemInspectionDevice);
		window.SetTarget(target);
	}

	/// <summary>
	/// Inspect runs locally and Dismantle runs on the server; neither entry is offered on read-only
	/// items.
	/// </summary>
	public override List<ItemComponentBase.ContextMenuData> GetContextMenuItems(ItemObject parent)
	{
		ItemComponentBase.ContextMenuData inspectEntry = new ItemComponentBase.ContextMenuData
		{
			Action = delegate
			{
				OpenInspectionWindow(parent);
			},
			AllowOnReadonly = false,
			ExecuteOnServer = false,
			Text = "UI/Context/Inspect"
		};
		ItemComponentBase.ContextMenuData dismantleEntry = new ItemComponentBase.ContextMenuData
		{
			Text = "UI/Context/Dismantle",
			AllowOnReadonly = false,
			Action = UnloadContents,
			ExecuteOnServer = true
		};
		return new List<ItemComponentBase.ContextMenuData>
		{
			inspectEntry,
			dismantleEntry
		};
	}

	/// <summary>
	/// Returns true if any item at any depth has no Generator, and registers each such item's ID as
	/// missing. Such items are not searched any deeper.
	/// </summary>
	public bool EnsureChildrenNonProxyItems()
	{
		bool result = false;
		for (int i = 0; i < NestedItems.Length; i++)
		{
			ItemObject itemObject = NestedItems[i];
			if (itemObject != null)
			{
				if (!itemObject.Generator)
				{
					Singleton<GlobalItemManager>.Instance.RegisterMissingItem(itemObject.ItemId);
					result = true;
					continue;
				}
				ItemComponentItemStorage nestedStorage = itemObject.GetComponent<ItemComponentItemStorage>(false);
				if (nestedStorage != null)
				{
					result |= nestedStorage.EnsureChildrenNonProxyItems();
				}
			}
		}
		return result;
	}
}
