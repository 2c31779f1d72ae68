/*
 * Adds display settings, namely an icon, a colour, a danger range and two visibility flags, on top
 * of a standard fluid effect. It serves them through the IFluidEffectStatBar getters. Clone copies
 * both the display fields and the inherited fluid limits, velocities and stat link. It then
 * rebuilds each trigger list through TryClone, so the copy does not share trigger objects with the
 * original.
 */
using UnityEngine;
using ParadoxNotion.Design;

[SDKScript]
public class StandardEntityFluidEffectDisplay : StandardEntityFluidEffect, IFluidEffectStatBar
{
	public Sprite Icon;
	public Color Color;
	public bool DisplayInCharacterWindow;

  /// <summary>
  /// The danger bounds start inverted (min at float.MaxValue, max at float.MinValue), so no value
  /// lies in the range until both are set.
  /// </summary>
  public float DangerMin = float.MaxValue;

  public float DangerMax = float.MinValue;

	public bool DisplayInStatBar = true;

	public StandardEntityFluidEffectDisplay()
	{
		// Red is the colour whenever no other is configured.
		Color = Color.red;
	}

	public override IEntityFluidEffect Clone()
	{
		StandardEntityFluidEffectDisplay clone = new StandardEntityFluidEffectDisplay();

		// The icon sprite is shared by reference, not duplicated.
		clone.Icon = Icon;
    clone.Color = Color;
    clone.DangerMin = DangerMin;
		clone.DangerMax = DangerMax;
		clone.DisplayInCharacterWindow = DisplayInCharacterWindow;
		clone.DisplayInStatBar = DisplayInStatBar;
		clone.DefaultValue = DefaultValue;
		clone.DefaultVelocity = DefaultVelocity;
		clone.MinValue = MinValue;
		clone.MaxValue = MaxValue;
		clone.MinVelocity = MinVelocity;
		clone.MaxVelocity = MaxVelocity;
		clone.ResetOnSpawn = ResetOnSpawn;
		clone.VelocityStat = VelocityStat;

		// Each list is cleared before it is filled, so only the copied triggers remain in the
		// clone.
		clone.FluidDerivativeTriggers.Clear();
		for (int i = 0; i < FluidDerivativeTriggers.Count; i++)
		{
			clone.FluidDerivativeTriggers.Add(FluidDerivativeTriggers[i].TryClone());
		}

		clone.FluidEventTriggerDefinitions.Clear();
		for (int i = 0; i < FluidEventTriggerDefinitions.Count; i++)
		{
			clone.FluidEventTriggerDefinitions.Add(FluidEventTriggerDefinitions[i].TryClone());
		}

		clone.TriggerGroups.Clear();
		for (int i = 0; i < TriggerGroups.Count; i++)
		{
			clone.TriggerGroups.Add(TriggerGroups[i].TryClone());
		}

		clone.EffectKey = EffectKey;

		return clone;
	}

  /// <summary>
  /// Returns the specified maximum danger point of this fluid
  /// </summary>
  /// <returns>maximum danger float value</returns>
	public float GetMaxDanger()
	{
    return DangerMax; 
	}

  /// <summary>
  /// Returns the specified minimum danger point of this fluid
  /// </summary>
  /// <returns>minimum danger float value</returns>
	public float GetMinDanger()
	{
    return DangerMin;
  }

	public string GetDisplayName()
	{
		// The name shown is the effect key's text form, not a localized string.
		return EffectKey.ToString();
	}

  public Sprite GetIcon()
	{
		return Icon;
	}

  public bool DoesDisplayStatBar()
	{
    return DisplayInStatBar;
  }

  public Color GetColor()
	{
		return Color;
	}

  public bool GetDisplayInCharacterWindow()
	{
		return DisplayInCharacterWindow;
	}
}
