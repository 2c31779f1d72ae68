/*
 * Plain data holder that pairs a tooltip panel kind with JSON data and a priority byte.
 */
using UnityEngine;

public class TooltipPanelData
{
	public EToolTipPanel Panel;

	public string JsonData;

	public byte Priority;
}
