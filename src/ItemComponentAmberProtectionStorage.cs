/*
 * Stores an item's amber protection state; any nonzero IsProtected counts as protected and is sent
 * in the frequent stream. An unprotected item that does not drop on death can be protected in two
 * ways. The context-menu Protect spends amber from the item's container, and dragging an amber
 * stack onto it (AcceptItem) takes the cost from that stack. Both first call the OnAmberProtect
 * hook and stop if it returns non-null. Both then invalidate the item and its storage.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

[ParadoxNotion.Design.Name("Internal/Amber Protection")]
public class ItemComponentAmberProtectionStorage : ItemComponentBase, IItemIconOverlay, IItemDragActionableTarget, IItemDragActionable
{
	[SFreqAttribute]
	public byte IsProtected;

	public ItemComponentAmberProtectionStorage()
	{

	}

	public override ItemComponentBase Clone()
	{
		ItemComponentAmberProtectionStorage target = new ItemComponentAmberProtectionStorage();
		target.IsProtected = this.IsProtected;
		
		return target;
	}

	public void CopyTo(ItemComponentAmberProtectionStorage target)
	{
		ItemComponentAmberProtectionStorage copyTarget = target as ItemComponentAmberProtectionStorage;
		if(copyTarget == null){
			Debug.LogError("Mismatching type in overriden copy method ItemComponentAmberProtectionStorage");
			return;
		}
		copyTarget.IsProtected = this.IsProtected;
	}

	public override void Reset()
	{
		IsProtected = 0;
	}

	public override void WriteFrequent(BitStream stream)
	{
		stream.WriteByte(IsProtected);
	}
	
	public override void ReadFrequent(BitStream stream)
	{
		IsProtected = stream.ReadByte();
	}

	public override void WriteFull(BitStream stream)
	{

	}
	
	public override void ReadFull(BitStream stream)
	{

	}

	public override List<ContextMenuData> GetContextMenuItems(ItemObject parent)
	{
        // The menu entry is offered only for unprotected items that stay on death; otherwise null
        // is returned. It is disabled when the container holds less amber than the cost, and the
        // cost is shown in brackets, for example "(5)".
        if (IsProtected == 0 && parent.GetDataProvider().DropsOnDeath == false)
		{
			Inventory storage = parent.GetContainer();
	        int currentAmount = storage.CountItem(RuntimeAssetManager.Instance.RefList.AmberItem);
	        int protectionCost = parent.GetDataProvider().GetProtectionCost();
	
	        List<ContextMenuData> items = new List<ContextMenuData>();
	        items.Add(new ContextMenuData
			{
				Action = Protect,
				AllowOnReadonly = false,
	            ExecuteOnServer = true,
	            Text = "UI/Context/Protect",
	            Disabled = currentAmount < protectionCost,
	            AdditionalData = "("+protectionCost+")",
	        });

			return items;
		}

        return null;
	}

    public override System.Nullable<EToolTipPanel> GetTooltipPanel()
	{
		return EToolTipPanel.AmberProtection;
	}

	public void Protect(ItemObject parent)
	{
        if (Oxide.Core.Interface.CallHook("OnAmberProtect", this, parent) != null)
		{
			return;
		}

		Inventory storage = parent.GetContainer();
		int protectionCost = parent.GetDataProvider().GetProtectionCost();
		
		int currentAmount = storage.CountItem(RuntimeAssetManager.Instance.RefList.AmberItem);
		
		if(currentAmount < protectionCost)
		{
			return;
		}
		
		// The flag is set only when ConsumeItem returns 0. The invalidation calls below run either
		// way.
		if(storage.ConsumeItem(RuntimeAssetManager.Instance.RefList.AmberItem, protectionCost) == 0)
		{
			IsProtected = 0x3;
		}

		Invalidate(parent);
        parent.InvalidateStorage();
	}

	public bool IconOverlayIsEnabled(ItemObject parent)
	{
		return true;
	}

	public Sprite GetIconOverlayImage()
	{
		return IsProtected == 0 ? RuntimeAssetManager.Instance.RefList.UIBuilder.AmberWarningSprite : RuntimeAssetManager.Instance.RefList.UIBuilder.AmberProtectionSprite;
	}

	public bool CanAcceptItem(ItemObject item, ItemObject parent, out Sprite icon)
	{
		// Only an amber item dropped onto an unprotected target is accepted, and the drag sprite
		// is returned with it.
		if(IsProtected != 0 || item.Generator != RuntimeAssetManager.Instance.RefList.AmberItem)
		{
			icon = null;
			return false;
		}
		
		icon = RuntimeAssetManager.Instance.RefList.UIBuilder.AmberProtectDragSprite;
		return true;
	}

	public void AcceptItem(ItemObject item, ItemObject parent)
	{
        if (Oxide.Core.Interface.CallHook("OnAmberProtect", this, parent) != null)
		{
			return;
		}

		// Repeats the checks from CanAcceptItem, because this runs on the server by itself. A
		// stack smaller than the cost is refused entirely rather than used in part.
		if (IsProtected != 0 || item.Generator != RuntimeAssetManager.Instance.RefList.AmberItem)
		{
			return;
		}

		int protectionCost = parent.GetDataProvider().GetProtectionCost();
		if (item.StackSize < protectionCost)
		{
			return;
		}

		item.ReduceStackSize(protectionCost);
		IsProtected = 0x3;
		Invalidate(parent);
        parent.InvalidateStorage();
    }

	public bool ShouldExecuteOnServer()
	{
		return true;
	}
}
