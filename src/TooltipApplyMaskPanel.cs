/*
 * Previews the first supported mask texture of a mask-applying item and lists, one per line, the
 * translated target-type name of each mask. Returns false when the component, its preview, or the
 * texture list is missing or empty.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipApplyMaskPanel : TooltipPanelBase
{
	public Text Label;
	public RawImage MaskPreview;

	/// <summary>
	/// Static, so it is shared by every instance of this panel and is emptied before each use.
	/// </summary>
	private static StringBuilder _stringBuilder = new StringBuilder();

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.ApplyMask;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
	{
		ItemComponentItemMask maskFileComp = instance.GetComponent<ItemComponentItemMask>(false);
		if (maskFileComp == null || maskFileComp.Preview == null || maskFileComp.Preview.SupportedMasks == null || maskFileComp.Preview.SupportedMasks.Count < 1) return false;

		Texture2D tex = maskFileComp.Preview.SupportedMasks[0];
		MaskPreview.texture = tex;

		_stringBuilder.Remove(0, _stringBuilder.Length);
		// AppendLine ends every entry, including the last, with a newline.
		for (int i = 0; i < maskFileComp.Masks.Count; i++)
		{
			_stringBuilder.AppendLine(LocalizationUtilities.TryTranslation(maskFileComp.Masks[i].TargetType.NameKey));
		}
		Label.text = _stringBuilder.ToString();
		return true;
	}
}
