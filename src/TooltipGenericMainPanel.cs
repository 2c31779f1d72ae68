/*
 * Fills the main tooltip block: category text coloured by rarity, a stack-size text that is
 * disabled when empty, and the icon footprint as width by height, such as "2x3". Returns true for
 * every item.
 */
using Candlelight;
using UnityEngine;
using UnityEngine.UI;

public class TooltipGenericMainPanel : TooltipPanelBase
{
	public Text DescriptiveCategoryText;
	public Text SizeText;
    public Text StackSize;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.GenericMain;
	}
		
	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		DescriptiveCategoryText.color = RuntimeAssetManager.Instance.RefList.UIBuilder.GetRarityColor(instance.GetRarity());
		DescriptiveCategoryText.text = GetRarityWithDescriptiveCategory(instance);
		StackSize.text = GetStackSize(instance);
		StackSize.enabled = !string.IsNullOrEmpty(StackSize.text);
		var size = instance.GetIconSize();
		SizeText.text = string.Format("{0}x{1}", size.X, size.Y);
		return true;
	}
}
