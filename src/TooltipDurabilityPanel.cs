/*
 * Fills the vehicle attachment panel with one colour and string picked from parallel arrays, using
 * a fixed damage value rather than item data, and returns true for any item.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDurabilityPanel : TooltipPanelBase
{
	public Color[] DamagedAmountColors;
	public string[] DamagedAmountStrings;
	public Text DamagedAmountText;

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.VehicleAttachment;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		// With fewer than 255 entries, the product truncates to 0; for example, 4 * (1/255) gives
		// index 0, so the first colour and string are used.
		float damaged = 1f / 255f;
		int statesCount = DamagedAmountColors.Length;
		int state = Mathf.Clamp((int)(statesCount * damaged), 0, DamagedAmountColors.Length - 1);
		DamagedAmountText.color = DamagedAmountColors[state];
		DamagedAmountText.text = DamagedAmountStrings[state];
		return true;
	}


}
