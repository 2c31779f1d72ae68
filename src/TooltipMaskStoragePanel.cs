/*
 * Describes an item that holds a mesh attachment mask: its translated mask type, the current
 * mask's name or "None", and a preview texture when a mask is set. The item needs a storage
 * component, a maskable-type component and an assigned type. A missing storage component returns
 * false quietly, while the other two cases log an error first.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipMaskStoragePanel : TooltipPanelBase
{
	public Text Label;
	public RawImage MaskPreview;

	/// <summary>
	/// Static, so it is shared by every instance of this panel and is emptied before each use.
	/// </summary>
	private static StringBuilder _stringBuilder = new StringBuilder();

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.MaskStorage;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
	{
		ItemComponentMaskStorage maskStorage = instance.GetComponent<ItemComponentMaskStorage>(false);
		if (maskStorage == null) return false;

		ItemComponentMaskableType maskableType = instance.GetComponent<ItemComponentMaskableType>(false);
		if (maskableType == null)
		{
			Debug.LogErrorFormat("{0} had ItemComponentMaskStorage but no ItemComponentMaskableType, please check configuration", instance);
			return false;
		}

		MeshAttachmentMask mask = maskStorage.Mask;
		KeyObject type = maskableType.MaskType;
		if (type == null)
		{
			Debug.LogErrorFormat("{0} had no mask type assigned in ItemComponentMaskableType", instance);
			return false;
		}

		_stringBuilder.Remove(0, _stringBuilder.Length);
		// The "Type" and "Current Mask" wording is fixed here and is not passed through
		// translation.
		_stringBuilder.AppendFormat("{0} Type", LocalizationUtilities.TryTranslation(type.NameKey));
		_stringBuilder.AppendFormat("\nCurrent Mask: {0}", mask != null ? mask.name : "None");
		Label.text = _stringBuilder.ToString();

		// With no mask, the preview is disabled and its previous texture is left assigned.
		MaskPreview.enabled = mask != null;
		if(mask != null)
		{
			MaskPreview.texture = mask.PreviewTexture;
		}
		return true;
	}
}
