/*
 * Supplies a colour and a percentage for an icon slider.
 */
using UnityEngine;

public interface IIconSlider
{
	Color GetColor();

	float GetPercentage();
}
