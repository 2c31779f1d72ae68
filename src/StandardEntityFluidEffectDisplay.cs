using UnityEngine;
using ParadoxNotion.Design;

[SDKScript]
public class StandardEntityFluidEffectDisplay : StandardEntityFluidEffect, IFluidEffectStatBar
{
	public Sprite Icon;
	public Color Color;
	public bool DisplayInCharacterWindow;

  /// <summary>
  /// The defaults are reversed (min is MaxValue, max is MinValue), so no danger range is set until
  /// both are configured.
  /// </summary>
  public float DangerMin = float.MaxValue;

  public float DangerMax = float.MinValue;

	public bool DisplayInStatBar = true;

	public StandardEntityFluidEffectDisplay()
	{
		Color = Color.red;
	}

	public override IEntityFluidEffect Clone()
	{
		StandardEntityFluidEffectDisplay obj = new StandardEntityFluidEffectDisplay();

		obj.Icon = Icon;
    obj.Color = Color;
    obj.DangerMin = DangerMin;
		obj.DangerMax = DangerMax;
		obj.DisplayInCharacterWindow = DisplayInCharacterWindow;
		obj.DisplayInStatBar = DisplayInStatBar;
		obj.DefaultValue = DefaultValue;
		obj.DefaultVelocity = DefaultVelocity;
		obj.MinValue = MinValue;
		obj.MaxValue = MaxValue;
		obj.MinVelocity = MinVelocity;
		obj.MaxVelocity = MaxVelocity;
		obj.ResetOnSpawn = ResetOnSpawn;
		obj.VelocityStat = VelocityStat;

		// The trigger lists are rebuilt with cloned entries, so editing the copy's triggers does
		// not affect this effect.
		obj.FluidDerivativeTriggers.Clear();
		for (int i = 0; i < FluidDerivativeTriggers.Count; i++)
		{
			obj.FluidDerivativeTriggers.Add(FluidDerivativeTriggers[i].TryClone());
		}

		obj.FluidEventTriggerDefinitions.Clear();
		for (int i = 0; i < FluidEventTriggerDefinitions.Count; i++)
		{
			obj.FluidEventTriggerDefinitions.Add(FluidEventTriggerDefinitions[i].TryClone());
		}

		obj.TriggerGroups.Clear();
		for (int i = 0; i < TriggerGroups.Count; i++)
		{
			obj.TriggerGroups.Add(TriggerGroups[i].TryClone());
		}

		obj.EffectKey = EffectKey;

		return obj;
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
		// The display name is the raw effect key text, not a localised name.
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
