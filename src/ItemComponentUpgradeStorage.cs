/*
 * Tracks how many upgrade points an item has used against a limit taken from its
 * ItemComponentUpgradeConfig. Awake copies the limit from that config, so it must be present when
 * Awake runs. CanApply compares a cost with the points left. Neither value is sent over the
 * network by this component.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Internal/Upgrade Storage")]
public class ItemComponentUpgradeStorage : ItemComponentBase
{
	public byte UpgradePointsLimit;

	public byte UpgradePointsCurrent;

	public override ItemComponentBase Clone()
	{
		ItemComponentUpgradeStorage clone = new ItemComponentUpgradeStorage();
		clone.UpgradePointsLimit = UpgradePointsLimit;
		clone.UpgradePointsCurrent = UpgradePointsCurrent;
		return clone;
	}

	public void CopyTo(ItemComponentUpgradeStorage target)
	{
		ItemComponentUpgradeStorage itemComponentUpgradeStorage = target as ItemComponentUpgradeStorage;
		if (itemComponentUpgradeStorage == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentUpgradeStorage");
			return;
		}
		itemComponentUpgradeStorage.UpgradePointsLimit = UpgradePointsLimit;
		itemComponentUpgradeStorage.UpgradePointsCurrent = UpgradePointsCurrent;
	}

	public override void Reset()
	{
		UpgradePointsLimit = 0;
		UpgradePointsCurrent = 0;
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
	/// Overwrites the limit on every Awake, so the config's value wins over any cloned or copied
	/// one.
	/// </summary>
	public override void Awake(ItemObject item, bool firstCreation)
	{
		ItemComponentUpgradeConfig upgradeConfig = item.GetComponent<ItemComponentUpgradeConfig>();
		UpgradePointsLimit = upgradeConfig.UpgradePointsLimit;
	}

	/// <summary>
	/// The subtraction is done in int, so byte values cannot wrap. Example: limit 10, current 7
	/// leaves 3, so a cost of 3 passes and 4 fails. If current is above the limit, the remainder is
	/// negative and any cost of zero or more fails.
	/// </summary>
	public bool CanApply(int upgradeCost)
	{
		int remaining = UpgradePointsLimit - UpgradePointsCurrent;
		return upgradeCost <= remaining;
	}

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.UpgradePoints;
	}
}
