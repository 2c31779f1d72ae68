/*
 * Lets one item act as a consumable upgrade that is dragged onto another item to add a mutator
 * stack to it. Awake reads the upgrade-point cost out of the mutator. CanApplyToItem checks that
 * cost, the target's upgrade components and the upgrade type before the drag is allowed.
 * ApplyToItem then applies the mutator and uses up one unit of the dragged stack. The context menu
 * offers Recycle as an alternative, which trades each unit for recycled fragment items.
 */
using System;
using System.Collections.Generic;
using Oxide.Core;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("ItemModifiers/ItemMutatorApplier")]
public class ItemComponentItemMutatorApplier : ItemComponentBase, IItemDragActionableSource, IItemDragActionable
{
	[AllowDerived]
	public ItemObjectMutatorStack Mutator;

	public KeyObject UpgradeType;

	public bool AddToMutatorStack = true;

	public bool UniqueUpgrade;

	public int RecycleReturnValue = 1;

	/// <summary>
	/// Upgrade-point cost, filled in by Awake from the mutator. It stays 0 after Reset, or keeps
	/// the cloned value, if Awake finds no upgrade-point component.
	/// </summary>
	private int _upgradeCost;

	public string TooltipDescription;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentItemMutatorApplier
		{
			Mutator = Mutator,
			UpgradeType = UpgradeType,
			AddToMutatorStack = AddToMutatorStack,
			UniqueUpgrade = UniqueUpgrade,
			RecycleReturnValue = RecycleReturnValue,
			_upgradeCost = _upgradeCost,
			TooltipDescription = TooltipDescription
		};
	}

	public void CopyTo(ItemComponentItemMutatorApplier target)
	{
		ItemComponentItemMutatorApplier copyTarget = target as ItemComponentItemMutatorApplier;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentItemMutatorApplier");
		}
		else
		{
			copyTarget.Mutator = Mutator.TryClone<ItemObjectMutatorStack>();
			copyTarget.UpgradeType = UpgradeType.TryClone<KeyObject>();
			copyTarget.AddToMutatorStack = AddToMutatorStack;
			copyTarget.UniqueUpgrade = UniqueUpgrade;
			copyTarget.RecycleReturnValue = RecycleReturnValue;
			copyTarget._upgradeCost = _upgradeCost;
			copyTarget.TooltipDescription = TooltipDescription.TryClone<string>();
		}
	}

	/// <summary>
	/// Unlike the field initialisers, Reset leaves AddToMutatorStack false and RecycleReturnValue
	/// 0.
	/// </summary>
	public override void Reset()
	{
		Mutator = null;
		UpgradeType = null;
		AddToMutatorStack = false;
		UniqueUpgrade = false;
		RecycleReturnValue = 0;
		_upgradeCost = 0;
		TooltipDescription = null;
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

	public int UpgradeCost => _upgradeCost;

	/// <summary>
	/// Scans the mutator's components in order, and the first ItemMutatorApplyUpgradePoints sets
	/// the cost. A missing mutator logs an error and leaves the cost untouched.
	/// </summary>
	public override void Awake(ItemObject item, bool firstCreation)
	{
		if (Mutator == null)
		{
			Debug.LogErrorFormat("null Mutator for ItemComponentItemMutatorApplier on item {0}", item);
			return;
		}
		bool foundUpgradePoints = false;
		for (int i = 0; i < Mutator.Components.Count; i++)
		{
			ItemMutatorApplyUpgradePoints itemMutatorApplyUpgradePoints = Mutator.Components[i] as ItemMutatorApplyUpgradePoints;
			if (itemMutatorApplyUpgradePoints != null)
			{
				foundUpgradePoints = true;
				_upgradeCost = itemMutatorApplyUpgradePoints.UpgradePointAmount;
				break;
			}
		}
		if (!foundUpgradePoints)
		{
			Debug.LogWarningFormat("Could not find ItemMutatorApplyUpgradePoints on {0}", item);
		}
	}

	/// <summary>
	/// Plain apply with no checks, stack choice or consumption. It always records the mutator on
	/// the target with a fresh loot seed.
	/// </summary>
	public void ApplyToItem(ItemObject target)
	{
		if (Mutator == null || target == null || target.Generator == null)
		{
			return;
		}

		target.AddMutator(Mutator, new ItemGeneratorConfigurationBlockSpawnSource
		{
			Seed = LootCalculator.Instance.GenerateItemSeed(),
			SourceData = SpawnEventSourceData.Default
		});
	}

	/// <summary>
	/// Checks run in a fixed order, and any failure returns false with a null icon. The target
	/// needs a generator, both upgrade components, and enough free upgrade storage for
	/// _upgradeCost.
	/// </summary>
	public bool CanApplyToItem(ItemObject target, ItemObject parent, out Sprite icon)
	{
		icon = null;
		if (target == null || target.Generator == null)
		{
			return false;
		}

		ItemComponentUpgradeConfig upgradeConfig = target.GetComponent<ItemComponentUpgradeConfig>();
		if (upgradeConfig == null)
		{
			return false;
		}

		ItemComponentUpgradeStorage upgradeStorage = target.GetComponent<ItemComponentUpgradeStorage>();
		if (upgradeStorage == null)
		{
			return false;
		}

		if (!upgradeStorage.CanApply(_upgradeCost))
		{
			return false;
		}

		// A unique upgrade only goes onto items built from a dynamic asset whose generation
		// history does not already contain this mutator, so a second copy is refused.
		if (UniqueUpgrade)
		{
			if (!(target.Generator is ItemGeneratorDynamicAsset))
			{
				return false;
			}

			ItemGenerationHistory generationHistory = target.GenerationHistory;
			if (generationHistory.HasMutator(Mutator))
			{
				return false;
			}
		}

		// The drag sprite is handed back only when the target lists this UpgradeType as
		// compatible.
		bool compatible = upgradeConfig.CompatibleUpgradeTypes.Contains(UpgradeType);
		icon = (compatible ? Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder.ItemModifierDragSprite : null);
		return compatible;
	}

	public void ApplyToItem(ItemObject target, ItemObject parent)
	{
		if (Mutator == null || target == null || target.Generator == null)
		{
			Debug.Log("Null");
			return;
		}

		// A hook result other than null cancels the whole apply, so nothing is mutated or
		// consumed.
		if (Interface.CallHook("OnItemMutatorApply", this, target, parent) != null) return;

		// With AddToMutatorStack the mutator is recorded on the item. Otherwise it runs once
		// directly with a random source seeded from the loot seed cast to int, and it is not added
		// to the item's mutator list.
		if (AddToMutatorStack)
		{
			target.AddMutator(Mutator, new ItemGeneratorConfigurationBlockSpawnSource
			{
				Seed = LootCalculator.Instance.GenerateItemSeed(),
				SourceData = SpawnEventSourceData.Default
			});
		}
		else
		{
			Mutator.Apply(target, SpawnEventSourceData.Default, new HurtRandom((int)LootCalculator.Instance.GenerateItemSeed()));
		}
		// One unit of the dragged stack is consumed only after the mutator has been applied.
		parent.ReduceStackSize(1);

		Interface.CallHook("OnItemMutatorApplied", this, target, parent);
	}

	/// <summary>
	/// Gives RecycleReturnValue fragment items into the parent's container, then removes one unit.
	/// </summary>
	public void Recycle(ItemObject parent)
	{
		ItemGeneratorAsset recycledFragmentItem = Singleton<RuntimeAssetManager>.Instance.RefList.RecycledFragmentItem;
		Singleton<GlobalItemManager>.Instance.GiveItem(recycledFragmentItem, RecycleReturnValue, parent.GetContainer());
		parent.ReduceStackSize(1);
	}

	public void RecycleAll(ItemObject parent)
	{
		// The count is read once because each Recycle shrinks the stack. For a stack of 4,
		// re-reading StackSize in the loop test would stop after 2 passes.
		int stackSize = parent.StackSize;
		for (int i = 0; i < stackSize; i++)
		{
			Recycle(parent);
		}
	}

	public bool ShouldExecuteOnServer()
	{
		return true;
	}

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.ApplyUpgrade;
	}

	public override List<ItemComponentBase.ContextMenuData> GetContextMenuItems(ItemObject parent)
	{
		List<ItemComponentBase.ContextMenuData> menuItems = new List<ItemComponentBase.ContextMenuData>();
		ItemComponentBase.ContextMenuData item = default(ItemComponentBase.ContextMenuData);
		item.Action = Recycle;
		item.ExecuteOnServer = true;
		item.AllowOnReadonly = false;
		item.Text = "UI/Context/Recycle";
		// Shows the fragment yield next to the menu text, for example "(1)" with the default
		// value.
		item.AdditionalData = $"({RecycleReturnValue})";
		menuItems.Add(item);
		return menuItems;
	}
}
