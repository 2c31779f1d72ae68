/*
 * Provides a tooltip colour.
 */
using UnityEngine;

public interface ITooltipColorProvider
{
	Color GetColor();
}
