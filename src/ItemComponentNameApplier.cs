/*
 * Renames an item. The drag check runs on the client, which opens a naming window. The chosen name
 * goes back through the item manager to ApplyToItemServer, which validates it, attaches a
 * name-override component if needed, and consumes one applier.
 */
using Oxide.Core;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("ItemModifiers/ItemNameApplier")]
public class ItemComponentNameApplier : ItemComponentBase, IItemDragActionableSource, IItemDragActionable
{
	public ItemObjectMutatorStack NameComponentMutator;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentNameApplier
		{
			NameComponentMutator = NameComponentMutator
		};
	}

	public void CopyTo(ItemComponentNameApplier target)
	{
		ItemComponentNameApplier copyTarget = target as ItemComponentNameApplier;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentNameApplier");
		}
		else
		{
			copyTarget.NameComponentMutator = NameComponentMutator.TryClone<ItemObjectMutatorStack>();
		}
	}

	public override void Reset()
	{
		NameComponentMutator = null;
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
	/// Valid targets are equippable or player-gear items that have not been named yet.
	/// </summary>
	public bool CanApplyToItem(ItemObject target, ItemObject parent, out Sprite icon)
	{
		if (target == null || target.Generator == null)
		{
			icon = null;
			return false;
		}
		// The icon is set before the type checks, so it comes back non-null even when this returns
		// false for a target that has a generator.
		icon = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.ItemModifierDragSprite;
		if (target.GetComponent<ItemComponentEquipProvider>() == null && !target.IsPlayerGearSlotType())
		{
			return false;
		}
		// An item that already has a name override is refused here, although ApplyToItemServer
		// itself would overwrite it.
		return target.GetComponent<ItemComponentNameOverride>() == null;
	}

	/// <summary>
	/// Client side. It closes the focused player's HUD and opens the naming window for the target,
	/// with no renaming yet.
	/// </summary>
	public void ApplyToItem(ItemObject target, ItemObject parent)
	{
		if (target == null || target.Generator == null)
		{
			return;
		}
		if (target.GetComponent<ItemComponentEquipProvider>() == null && !target.IsPlayerGearSlotType())
		{
			return;
		}
		GameObject focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
		focusedPlayer.GetComponent<PlayerHudManager>().CloseAll();
		ItemNamerWindow window = WindowManager.GetWindow<ItemNamerWindow>();
		// Confirming the window sends the raw text, the target and the applier item to the item
		// manager's client naming call.
		window.ExecuteAction = delegate(string s)
		{
			Singleton<GlobalItemManager>.Instance.NameItemClient(target, parent, s);
		};
		window.DisplaySlot.Slot.SetItem(target);
		window.SetContext(Singleton<GameManager>.Instance.FocusedPlayer);
		window.Open();
	}

	/// <summary>
	/// Server side of the rename.
	/// </summary>
	public void ApplyToItemServer(ItemObject targetItem, ItemObject parent, string toName)
	{
		string resolvedString = ChatManagerServer.CleanupGeneral(toName);
		// The length check applies to the cleaned name: anything shorter than 4 or longer than 20
		// characters is dropped without consuming the applier.
		if (resolvedString.Length < 4 || resolvedString.Length > 20) {
			return;
		}

		// The hook gets the uncleaned name, and a non-null result cancels the rename.
		if (Interface.CallHook("OnItemRename", targetItem, parent, toName) != null) return;

		ItemComponentNameOverride itemComponentNameOverride = targetItem.GetComponent<ItemComponentNameOverride>();
		if (itemComponentNameOverride == null)
		{
			// The mutator is expected to add the name-override component, which is then fetched
			// again so the name can be written into it.
			targetItem.AddMutator(NameComponentMutator, new ItemGeneratorConfigurationBlockSpawnSource
			{
				Seed = LootCalculator.Instance.GenerateItemSeed(),
				SourceData = SpawnEventSourceData.Default
			});
			itemComponentNameOverride = targetItem.GetComponent<ItemComponentNameOverride>();
		}
		itemComponentNameOverride.NameKey = resolvedString;
		// Invalidate runs after the key is set so the new name takes effect.
		itemComponentNameOverride.Invalidate(targetItem);
		parent.ReduceStackSize(1);
	}

	/// <summary>
	/// Returning false keeps the drag action on the client, which has the window, and the server is
	/// reached through the naming call.
	/// </summary>
	public bool ShouldExecuteOnServer()
	{
		return false;
	}
}
