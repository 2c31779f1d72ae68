/*
 * Marks an item as taking masks of one type, and makes sure the item also carries the storage
 * component that holds the applied mask.
 */
using System;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

/// <summary>
/// Declares ItemComponentMaskStorage as required, and ConstructRequiredComponents creates it.
/// </summary>
[AOTRequireComponent(Type=typeof(ItemComponentMaskStorage))]
public class ItemComponentMaskableType : ItemComponentBase
{
	public KeyObject MaskType;

	public bool HideTooltip;

	public bool BlockDragAssignment;

	public override ItemComponentBase Clone()
	{
		return new ItemComponentMaskableType
		{
			MaskType = MaskType,
			HideTooltip = HideTooltip,
			BlockDragAssignment = BlockDragAssignment
		};
	}

	public void CopyTo(ItemComponentMaskableType target)
	{
		ItemComponentMaskableType copyTarget = target as ItemComponentMaskableType;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentMaskableType");
		}
		else
		{
			copyTarget.MaskType = MaskType.TryClone<KeyObject>();
			copyTarget.HideTooltip = HideTooltip;
			copyTarget.BlockDragAssignment = BlockDragAssignment;
		}
	}

	/// <summary>
	/// Adds a mask storage only if the item has none, so calling it again does not create
	/// duplicates.
	/// </summary>
	public override void ConstructRequiredComponents(ItemObject item)
	{
		ItemComponentMaskStorage maskStorage = item.GetComponent<ItemComponentMaskStorage>();
		if (maskStorage == null)
		{
            ItemComponentMaskStorage itemComponentMaskStorage = new ItemComponentMaskStorage();
            // Reset clears the new storage's Mask before it is attached.
            itemComponentMaskStorage.Reset();
            item.AddUniqueComponent(itemComponentMaskStorage);
		}
	}

	public override void Reset()
	{
		MaskType = null;
		HideTooltip = false;
		BlockDragAssignment = false;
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

	public override EToolTipPanel? GetTooltipPanel()
	{
		// With HideTooltip set, the base class chooses the panel instead of the mask-storage
		// panel.
		return (!HideTooltip) ? new EToolTipPanel?(EToolTipPanel.MaskStorage) : base.GetTooltipPanel();
	}
}
