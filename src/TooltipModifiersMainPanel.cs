/*
 * Lists the effects an item grants when equipped, under a translated header and in a fixed
 * blue-tinted colour, each described against the effect with the same key on the compare item.
 * AccumulateEffectsOfItem gathers gear-provider effects first, then equip-passive effects, into a
 * list that SetData reads. Always returns true, and the header is written even when there are no
 * effects.
 */
using Candlelight;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipModifiersMainPanel : TooltipPanelBase
{
	public Text ModifiersText;
	public Color TextColor;

	/// <summary>
	/// Reused component buffers, each cleared before it is filled.
	/// </summary>
	private readonly List<ItemComponentGearProvider> _passiveGearEffectBuffer =
		new List<ItemComponentGearProvider>();

	private readonly List<ItemComponentEquipPassiveEffects> _passiveEquipEffectBuffer =
		new List<ItemComponentEquipPassiveEffects>();
	
	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.Modifiers;
	}

	/// <summary>
	/// Rebuilt on each accumulation; it keeps the last item's effects until the next fill.
	/// </summary>
	readonly List<IEntityEffect> _additionalEffects = new List<IEntityEffect>();
		
	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
	{
		AccumulateEffectsOfItem(instance);
		StringBuilder sb = new StringBuilder();
		
		string header = LocalizationUtilities.TryTranslation("UI/Tooltips/Effects on Equip");
		// The colour tag opened here is closed after the loop.
		sb.Append(string.Format("<b><size=14>{0}</size></b><color=#BBBBff>", header));
		for (int i = 0; i < _additionalEffects.Count; i++)
		{
			IEntityEffect effect = _additionalEffects[i];
			if (effect == null) continue;
			sb.Append("\n");
			IEntityEffect compEffect = toCompare == null ? null : toCompare.GetEffect(effect.GetEffectKey());
			sb.Append(effect.GetDescriptionString(compEffect, true));
		}
		sb.Append("</color>\n");

		ModifiersText.text = sb.ToString();
		return true;
	}

	private void AccumulateEffectsOfItem(IItemComponentObject instance)
	{
		// A null item returns before anything is cleared, so the previous effects remain and are
		// shown again.
		if (instance == null) return;
		_passiveGearEffectBuffer.Clear();
		instance.GetComponents(_passiveGearEffectBuffer);
		// Cleared between the two fills, so the result is gear effects followed by passive equip
		// effects, in component order.
		_additionalEffects.Clear();
		for (var idx = 0; idx < _passiveGearEffectBuffer.Count; idx++)
		{
			var passiveDamageComponent = _passiveGearEffectBuffer[idx];
			for (int j = 0; j < passiveDamageComponent.Effects.Count; j++)
			{
				_additionalEffects.Add(passiveDamageComponent.Effects[j]);
			}
		}

		_passiveEquipEffectBuffer.Clear();
		instance.GetComponents(_passiveEquipEffectBuffer);
		for (var idx = 0; idx < _passiveEquipEffectBuffer.Count; idx++)
		{
			var passiveEffectComponent = _passiveEquipEffectBuffer[idx];
			for (var j = 0; j < passiveEffectComponent.Effects.Count; j++)
			{
				_additionalEffects.Add(passiveEffectComponent.Effects[j]);
			}
		}
	}

}
