/*
 * Lists a consumable's on-use effects, one per line, each described against the effect with the
 * same key on the compare item. AccumulateEffectsOfItem gathers the effects of every on-use
 * component into a reused list, and SetData then formats them. Always returns true, even when
 * there are no effects and the label ends up empty.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipConsumableLabelPanel : TooltipPanelBase
{
	public Text EffectsLabel;
	StringBuilder _stringBuilder = new StringBuilder();

	readonly List<IEntityEffect> _additionalEffects = new List<IEntityEffect>();
	private readonly List<ItemComponentOnUseEffects> _componentCache = new List<ItemComponentOnUseEffects>();

	public override EToolTipPanel GetPanelType()
	{
		return EToolTipPanel.EffectsOnConsumptionLabel;
	}

	public override bool SetData(IItemComponentObject instance, IItemComponentObject toCompare)
	{
		AccumulateEffectsOfItem(instance);

		StringBuilder sb = _stringBuilder;
		// The builder is a reused field, so it is emptied before each use.
		sb.Remove(0, _stringBuilder.Length);
		
		for (int i = 0; i < _additionalEffects.Count; i++)
		{
			IEntityEffect neff = _additionalEffects[i];
			if (neff == null) continue;
			IEntityEffect compEffect = toCompare == null ? null : toCompare.GetEffect(neff.GetEffectKey());
			// The second argument true matches how the equip effect lists elsewhere are described.
			sb.AppendLine(neff.GetDescriptionString(compEffect, true));
		}
		EffectsLabel.text = sb.ToString();
		return true;
	}

	private void AccumulateEffectsOfItem(IItemComponentObject instance)
	{
		// A null item returns before the lists are cleared, so the effects gathered for the
		// previous item stay in place.
		if (instance == null) return;
		_componentCache.Clear();
		instance.GetComponents(_componentCache);
		_additionalEffects.Clear();
		for (var idx = 0; idx < _componentCache.Count; idx++)
		{
			var passiveDamageComponent = _componentCache[idx];
			for (int j = 0; j < passiveDamageComponent.Effects.Count; j++)
			{
				_additionalEffects.Add(passiveDamageComponent.Effects[j]);
			}
		}
	}

}
