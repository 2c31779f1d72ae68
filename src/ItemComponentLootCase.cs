/*
 * Opens a loot case from its context menu on the server. It rolls the configured loot tree, puts
 * the results into the case's container, and consumes one case.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("Loot Case")]
public class ItemComponentLootCase : ItemComponentBase
{
	public LootTree LootTree;
	public bool ForceBlueprints;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentLootCase
		{
			LootTree = LootTree,
			ForceBlueprints = ForceBlueprints
		};
	}

	public void CopyTo(ItemComponentLootCase target)
	{
		ItemComponentLootCase copyTarget = target as ItemComponentLootCase;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentLootCase");
		}
		else
		{
			copyTarget.LootTree = LootTree.TryClone<LootTree>();
			copyTarget.ForceBlueprints = ForceBlueprints;
		}
	}

	public override void Reset()
	{
		LootTree = null;
		ForceBlueprints = false;
	}

	public override void WriteFrequent(BitStream stream)
	{
	}

	public override void ReadFrequent(BitStream stream)
	{
	}

	public override void WriteFull(BitStream stream)
	{
	}

	public override void ReadFull(BitStream stream)
	{
	}

	/// <summary>
	/// Stops early on a client, with no loot tree, with no container, or on an empty stack. Nothing
	/// is consumed in those cases.
	/// </summary>
	public void OpenCase(ItemObject parent)
	{
		if (!uLink.Network.isServer)
		{
			Debug.LogWarning("RandomizeColors needs be called from server");
			return;
		}
		if (LootTree == null)
		{
			return;
		}
		Inventory container = parent.GetContainer();
		if (container == null)
		{
			return;
		}
		if (parent.StackSize == 0)
		{
			return;
		}
		// The last case is taken out of the container before any loot is given, so rolled items
		// can use its slot.
		if (parent.StackSize == 1)
		{
			container.RemoveItem(parent);
		}

		// ForceBlueprints is passed straight to the roll.
		List<ItemObject> itemsRolled = LootCalculator.Instance.RollConfig(LootTree, ForceBlueprints);
		// The hook's return value is ignored, so opening always continues after it.
		Interface.CallHook("OnLootCaseOpen", this, parent, container, itemsRolled);
		foreach (ItemObject item in itemsRolled) {
			Singleton<GlobalItemManager>.Instance.GiveItemWithSpill(item, container);
		}

		// The stack is reduced after the loot has been handed out.
		parent.ReduceStackSize(1);
	}

	public override List<ItemComponentBase.ContextMenuData> GetContextMenuItems(ItemObject parent)
	{
		List<ItemComponentBase.ContextMenuData> menuItems = new List<ItemComponentBase.ContextMenuData>();
		ItemComponentBase.ContextMenuData item = default(ItemComponentBase.ContextMenuData);
		// ExecuteOnServer is set because OpenCase does nothing unless it runs on the server.
		item.Action = OpenCase;
		item.AllowOnReadonly = false;
		item.ExecuteOnServer = true;
		item.Text = "UI/Context/Open";
		menuItems.Add(item);
		return menuItems;
	}
}
