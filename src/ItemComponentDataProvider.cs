/*
 * Static descriptive data for an item: localization keys, rarity, stack limit, slot types, tooltip
 * panels, icon size and amber protection settings. It answers rarity and name-key queries and adds
 * the amber protection tooltip panel for items that do not always drop. When such an item is
 * built, it attaches an amber protection storage component seeded from StartsAmberProtected and
 * AmberValue. GetProtectionCost maps AmberValue through a global curve to a cost of at least 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using ParadoxNotion.Design;

[Serializable, SDKScript(Full = true)]
public class ItemComponentDataProvider : ItemComponentBase, IItemComponentRarityProvider, IItemComponentNameProvider
{
	[LocalizationKey]
	public string NameKey;

	[LocalizationKey]
	[FormerlySerializedAs("DescriptiveCategoryKey")]
	public string CategoryKey;

	[LocalizationKey]
	public string DescriptionKey;

	public ERarity Rarity;

	/// <summary>
	/// Defaults to 255, but Reset sets it to 0.
	/// </summary>
	public ushort MaxStackSize = 255;

	[Name("Always Drop Item on Death?")]
	[Tooltip("When PlayerLootMode is not Full Loot, should this item always drop on death?")]
	public bool DropsOnDeath;

	public int AmberValue = 1;

	public bool StartsAmberProtected;

	/// <summary>
	/// The new modifier hides an inherited OptionalSlotTypes member, so code going through the base
	/// type does not see this list.
	/// </summary>
	public new List<ESlotType> OptionalSlotTypes = new List<ESlotType>();

	public ESlotType RequiredSlotType;

	public EToolTipPanel[] TooltipPanels = new EToolTipPanel[]
	{
		EToolTipPanel.Title,
		EToolTipPanel.GenericMain,
		EToolTipPanel.DescriptionPanel,
		EToolTipPanel.TransitionsPanel
	};

	public Coord IconSize = new Coord(1, 1);

	/// <summary>
	/// The slot list is copied element by element into the clone's own list, but the TooltipPanels
	/// array reference is shared between source and clone.
	/// </summary>
	public override ItemComponentBase Clone()
	{
		ItemComponentDataProvider clone = new ItemComponentDataProvider();
		clone.NameKey = this.NameKey;
		clone.CategoryKey = this.CategoryKey;
		clone.DescriptionKey = this.DescriptionKey;
		clone.Rarity = this.Rarity;
		clone.MaxStackSize = this.MaxStackSize;
		clone.DropsOnDeath = this.DropsOnDeath;
		clone.AmberValue = this.AmberValue;
		clone.StartsAmberProtected = this.StartsAmberProtected;
		clone.OptionalSlotTypes.Clear();
		for (int i = 0; i < this.OptionalSlotTypes.Count; i++)
		{
			clone.OptionalSlotTypes.Add(this.OptionalSlotTypes[i]);
		}
		clone.RequiredSlotType = this.RequiredSlotType;
		clone.TooltipPanels = this.TooltipPanels;
		clone.IconSize = this.IconSize;
		return clone;
	}

	/// <summary>
	/// TooltipPanels are written into the target's existing array, so that array must be at least
	/// as long as the source's; after Reset the target's array is null and this loop throws.
	/// </summary>
	public void CopyTo(ItemComponentDataProvider target)
	{
		ItemComponentDataProvider typedTarget = target as ItemComponentDataProvider;
		if (typedTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentDataProvider");
			return;
		}
		typedTarget.NameKey = this.NameKey.TryClone<string>();
		typedTarget.CategoryKey = this.CategoryKey.TryClone<string>();
		typedTarget.DescriptionKey = this.DescriptionKey.TryClone<string>();
		typedTarget.Rarity = this.Rarity;
		typedTarget.MaxStackSize = this.MaxStackSize;
		typedTarget.DropsOnDeath = this.DropsOnDeath;
		typedTarget.AmberValue = this.AmberValue;
		typedTarget.StartsAmberProtected = this.StartsAmberProtected;
		typedTarget.OptionalSlotTypes.Clear();
		for (int i = 0; i < this.OptionalSlotTypes.Count; i++)
		{
			typedTarget.OptionalSlotTypes.Add(this.OptionalSlotTypes[i]);
		}
		typedTarget.RequiredSlotType = this.RequiredSlotType;
		for (int j = 0; j < this.TooltipPanels.Length; j++)
		{
			typedTarget.TooltipPanels[j] = this.TooltipPanels[j];
		}
		typedTarget.IconSize = this.IconSize;
	}

	/// <summary>
	/// Reset leaves TooltipPanels null and MaxStackSize and AmberValue at 0, which differ from the
	/// field initialisers.
	/// </summary>
	public override void Reset()
	{
		this.NameKey = null;
		this.CategoryKey = null;
		this.DescriptionKey = null;
		this.Rarity = ERarity.Common;
		this.MaxStackSize = 0;
		this.DropsOnDeath = false;
		this.AmberValue = 0;
		this.StartsAmberProtected = false;
		if (this.OptionalSlotTypes != null)
		{
			this.OptionalSlotTypes.Clear();
		}
		this.RequiredSlotType = ESlotType.None;
		this.TooltipPanels = null;
		this.IconSize = default(Coord);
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
	/// True when the type is in the optional list or equals the required slot type.
	/// </summary>
	public bool IsSlotType(ESlotType type)
	{
		return this.OptionalSlotTypes.Contains(type) || this.RequiredSlotType == type;
	}

	public ERarity GetRarity()
	{
		return this.Rarity;
	}

	public string GetNameKey(IItemComponentObject item)
	{
		return this.NameKey;
	}

	/// <summary>
	/// Gives the AmberProtection panel only for items that do not always drop on death, otherwise
	/// no panel.
	/// </summary>
	public override EToolTipPanel? GetTooltipPanel()
	{
		return (!this.DropsOnDeath) ? new EToolTipPanel?(EToolTipPanel.AmberProtection) : default(EToolTipPanel?);
	}

	/// <summary>
	/// Items that always drop, or that already have protection storage, get nothing added.
	/// </summary>
	public override void ConstructRequiredComponents(ItemObject item)
	{
		if (this.DropsOnDeath)
		{
			return;
		}
		ItemComponentAmberProtectionStorage itemComponentAmberProtectionStorage = item.GetComponent<ItemComponentAmberProtectionStorage>();
		if (itemComponentAmberProtectionStorage != null)
		{
			return;
		}
		itemComponentAmberProtectionStorage = Singleton<ClassInstancePool>.Instance.GetNewInstance<ItemComponentAmberProtectionStorage>();
		itemComponentAmberProtectionStorage.Reset();
		item.AddUniqueComponent(itemComponentAmberProtectionStorage);
		// IsProtected is 0 only when StartsAmberProtected is false and AmberValue is above 0;
		// otherwise it is 3. For example, AmberValue 0 gives 3 even without StartsAmberProtected.
		itemComponentAmberProtectionStorage.IsProtected = (byte)((!this.StartsAmberProtected && this.AmberValue > 0) ? 0 : 3);
	}

	public int GetProtectionCost()
	{
		// The curve value at AmberValue is rounded up, with a floor of 1; for example, 2.1 gives
		// 3, and 0 or a negative value gives 1.
		return Mathf.Max(1, Mathf.CeilToInt(Singleton<GlobalItemManager>.Instance.AmberProtectionCostCurve.Evaluate((float)this.AmberValue)));
	}
}
