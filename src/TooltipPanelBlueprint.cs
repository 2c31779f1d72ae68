/*
 * Shows a blueprint's research cost, one item generator and amount per display slot. It returns
 * false when the item carries no blueprint storage, and it is one of the panels that accepts
 * blueprint items.
 */
using System;
using UnityEngine;

public class TooltipPanelBlueprint : TooltipPanelBase
{
    public DisplaySlotProxy[] DisplaySlots;

    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.Blueprint;
    }

    public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
    {
        ItemComponentBlueprintStorage blueprintStorage = ((IComponentizedObject<ItemComponentBase>)instance).GetComponent<ItemComponentBlueprintStorage>(false);
        if (blueprintStorage == null)
        {
            return false;
        }
        for (int i = 0; i < this.DisplaySlots.Length; i++)
        {
            // Slots past the last cost entry are emptied with a null generator and an amount of 0.
            if (i >= blueprintStorage.ResearchCost.Count)
            {
                this.DisplaySlots[i].Slot.SetGenerator(null, 0);
            }
            else
            {
                BlueprintIngredient blueprintIngredient = blueprintStorage.ResearchCost[i];
                // The ingredient's GeneratorId is used as an index into the global item generator
                // array.
                ItemGeneratorAsset itemGeneratorAsset = Singleton<GlobalItemManager>.Instance.ItemGenerators[(int)blueprintIngredient.GeneratorId];
                this.DisplaySlots[i].Slot.SetGenerator(itemGeneratorAsset, blueprintIngredient.StackSize);
            }
        }
        return true;
    }

    public override bool CanTargetBlueprintItem()
    {
        return true;
    }
}
