/*
 * Supplies what a stat bar shows: name, icon, colour, value and velocity, value and danger limits,
 * and whether the bar is displayed.
 */
using UnityEngine;

[SDKScript]
public interface IFluidEffectStatBar
{
	string GetDisplayName();

	float GetValue(bool recalc = true);

	float GetVelocity(bool recalc = true);

	float GetTimeToRange(float maxValue, float minValue);

	float GetMaxDanger();

	float GetMinDanger();

	float GetMaxValue();

	float GetMinValue();

	Sprite GetIcon();

	float GetRollingVelocityAverage();

	Color GetColor();

	bool DoesDisplayStatBar();
}
