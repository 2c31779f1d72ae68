/*
 * Describes which upgrade types an item accepts and how many upgrade points it can take, and makes
 * sure the item also carries an ItemComponentUpgradeStorage. That storage reads UpgradePointsLimit
 * from this config in its Awake, so the limit here caps later upgrades. Both types ask for the
 * UpgradePoints tooltip panel. No data is sent over the network.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[AOTRequireComponent(Type = typeof(ItemComponentUpgradeStorage))]
[Name("Properties/Upgradeable")]
public class ItemComponentUpgradeConfig : ItemComponentBase
{
	public List<KeyObject> CompatibleUpgradeTypes = new List<KeyObject>();

	/// <summary>
	/// The initializer gives 10, but Reset sets 0, so a reset config allows no upgrade points until
	/// reassigned.
	/// </summary>
	public byte UpgradePointsLimit = 10;

	public override ItemComponentBase Clone()
	{
		ItemComponentUpgradeConfig clone = new ItemComponentUpgradeConfig();
		clone.CompatibleUpgradeTypes.Clear();
		for (int i = 0; i < CompatibleUpgradeTypes.Count; i++)
		{
			clone.CompatibleUpgradeTypes.Add(CompatibleUpgradeTypes[i]);
		}
		clone.UpgradePointsLimit = UpgradePointsLimit;
		return clone;
	}

	public void CopyTo(ItemComponentUpgradeConfig target)
	{
		ItemComponentUpgradeConfig itemComponentUpgradeConfig = target as ItemComponentUpgradeConfig;
		if (itemComponentUpgradeConfig == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentUpgradeConfig");
			return;
		}
		itemComponentUpgradeConfig.CompatibleUpgradeTypes.Clear();
		for (int i = 0; i < CompatibleUpgradeTypes.Count; i++)
		{
			itemComponentUpgradeConfig.CompatibleUpgradeTypes.Add(CompatibleUpgradeTypes[i].TryClone());
		}
		itemComponentUpgradeConfig.UpgradePointsLimit = UpgradePointsLimit;
	}

	/// <summary>
	/// Adds storage only when the item has none, so the item keeps one storage component. The new
	/// storage is Reset before it is added.
	/// </summary>
	public override void ConstructRequiredComponents(ItemObject item)
	{
		ItemComponentUpgradeStorage existingStorage = item.GetComponent<ItemComponentUpgradeStorage>();
		if (existingStorage != null)
		{
			return;
		}
		ItemComponentUpgradeStorage upgradeStorage = new ItemComponentUpgradeStorage();
		upgradeStorage.Reset();
		item.AddUniqueComponent(upgradeStorage);
	}

	public override void Reset()
	{
		if (CompatibleUpgradeTypes != null)
		{
			CompatibleUpgradeTypes.Clear();
		}
		UpgradePointsLimit = 0;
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

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.UpgradePoints;
	}
}
