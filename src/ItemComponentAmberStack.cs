/*
 * Adds a "Protect All" entry to an amber stack. It protects every eligible unprotected item in the
 * same container, paying with that amber. GetTotalProtectionCost and ProtectAll use the same
 * filter: an occupied root slot, an item that does not drop on death, and one with an unprotected
 * protection component. This keeps the menu's shown cost and the spend in step.
 */
using System.Collections.Generic;
using uLink;

[ParadoxNotion.Design.Name("Internal/Amber Stack")]
public class ItemComponentAmberStack : ItemComponentBase
{
	public ItemComponentAmberStack()
	{

	}

	public override ItemComponentBase Clone()
	{
		ItemComponentAmberStack target = new ItemComponentAmberStack();
		
		return target;
	}

	public void CopyTo(ItemComponentAmberStack target)
	{
		ItemComponentAmberStack copyTarget = target as ItemComponentAmberStack;
		if(copyTarget == null){
			UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentAmberStack");
			return;
		}
	}

	public override void Reset()
	{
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

	public void ProtectAll(ItemObject parent)
	{
		Inventory storage = parent.GetContainer();
		ItemGeneratorAsset mat = parent.Generator;
		
		// Checks the total up front and does nothing if the container's count of this amber type
		// falls short.
		int totalProtectionCost = GetTotalProtectionCost(storage);
		int currentAmount = storage.CountItem(parent.Generator);
		if (currentAmount < totalProtectionCost)
		{
			return;
		}

		for(int i = 0; i < storage.Capacity; i++)
		{
			ItemObject objInSlot = storage.GetSlot(i);
			if (objInSlot == null)
			{
				continue;
			}

			if (objInSlot.GetDataProvider().DropsOnDeath)
			{
				continue;
			}

			// Multi-slot items fill several slots, so only their root slot is handled, and each
			// item is protected and charged once.
			if (storage.GetRootSlotIndex(i) != i)
			{
				continue;
			}
			
			ItemComponentAmberProtectionStorage child = objInSlot.GetComponent<ItemComponentAmberProtectionStorage>(false);
			if (child == null)
			{
				continue;
			}
			
			if(child.IsProtected != 0)
			{
				continue;
			}

			// An item the hook blocks is skipped and is not charged.
			if (Oxide.Core.Interface.CallHook("OnAmberProtect", this, objInSlot) != null)
			{
				continue;
			}

			int protectionCost = objInSlot.GetDataProvider().GetProtectionCost();
			// Pays from the clicked stack while it can cover the whole cost, then falls back to
			// the container. Example: costs 5 and 3, stack of 6. The first item takes 5 from the
			// stack, leaving 1. The second item then consumes 3 from the container.
			if (parent.StackSize >= protectionCost)
			{
				parent.ReduceStackSize(protectionCost);
			}
			else if(storage.ConsumeItem(mat, protectionCost) != 0)
			{
				throw new System.Exception("Error in amber protection calculation XX");
			}
			
			
			child.IsProtected = 0x3;
			child.Invalidate(objInSlot);
		}
        parent.InvalidateStorage();
	}
	
	public override List<ContextMenuData> GetContextMenuItems(ItemObject parent)
	{
		Inventory storage = parent.GetContainer();
		int totalProtectionCost = GetTotalProtectionCost(storage);
		int currentAmount = storage.CountItem(parent.Generator);

		List<ContextMenuData> items = new List<ContextMenuData>();
        // The entry is always returned. It is disabled with "Insufficient Amber" when the
        // container holds less than the total, and the total is shown in brackets.
        items.Add(new ContextMenuData
		{
			Action = ProtectAll,
			AllowOnReadonly = false,
			ExecuteOnServer = true,
			Text = "UI/Context/Protect All",
			AdditionalData = " ( "+totalProtectionCost+" )",
			Disabled = currentAmount < totalProtectionCost,
			DisabledReason = "Insufficient Amber"
		});
        return items;
	}
	
	
	
    private static int GetTotalProtectionCost(Inventory storage)
	{
		int totalProtectionCost = 0;
		
        for(int i = 0; i < storage.Capacity; i++)
		{
			ItemObject objInSlot = storage.GetSlot(i);
			if (objInSlot == null)
			{
				continue;
			}

			if (objInSlot.GetDataProvider().DropsOnDeath)
			{
				continue;
			}
			
			if (storage.GetRootSlotIndex(i) != i)
			{
				continue;
			}
			
			ItemComponentAmberProtectionStorage child = objInSlot.GetComponent<ItemComponentAmberProtectionStorage>(false);
			if (child == null)
			{
				continue;
			}
			
			if(child.IsProtected != 0)
			{
				continue;
			}
			
			totalProtectionCost += objInSlot.GetDataProvider().GetProtectionCost();
		}
		return totalProtectionCost;
	}
}
