/*
 * Builds rich text for an item's combat effects: one primary effect in large bold type, then the
 * other attack effects, then the effects granted on equip. Each entry is described against the
 * effect with the same key on the comparer item. The primary key comes from the item's attack
 * configuration and falls back to the damage key. AccumulateEffectsOfItem runs on the item and
 * then on each nested stored item, filling three instance fields that SetData reads and resets, so
 * these fields carry state only within one call.
 */
using Candlelight;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipAttackEffectsPanel : TooltipPanelBase
{
	public Text ModifiersText;
	public Color TextColor;
	
	public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.AttackEffects;
    }

	/// <summary>
	/// The primary effect holds the last match found, so a matching effect on a later nested item
	/// replaces an earlier one.
	/// </summary>
	IEntityEffect _primaryEffect;
	readonly List<IEntityEffect> _additionalEffects = new List<IEntityEffect>();
	readonly List<IEntityEffect> _additionalAttackEffects = new List<IEntityEffect>();
	/// <summary>
	/// Reused component buffers, cleared before each fill.
	/// </summary>
	List<ItemComponentAttackEffects> attackEffectBuffer = new List<ItemComponentAttackEffects>();
	List<ItemComponentEquipPassiveEffects> passiveEffectBuffer = new List<ItemComponentEquipPassiveEffects>();

	
	public override bool SetData(IItemComponentObject instance, IItemComponentObject comparer)
	{
		//get the primary effect key off of the item first.
		EntityFluidEffectKey primaryKey;
		//is this a weapon?
		var attackConfig = instance.GetComponent<ItemComponentInstantAttackConfiguration>(false);
		if (attackConfig != null)
		{
			primaryKey = attackConfig.PrimaryType;
		}
		else
		{
			primaryKey = EntityFluidEffectKeyDatabase.Instance.Damage;
		}
		AccumulateEffectsOfItem(instance, primaryKey);
		
		//get nested items
		var server = instance.GetComponent<ItemComponentItemStorage>(false);
		if (server != null)
		{
			for (var index = 0; index < server.NestedItems.Length; index++)
			{
				var nested = server.NestedItems[index];
				AccumulateEffectsOfItem(nested, primaryKey);
			}
		}

		// When no effect matched the primary key, the first other attack effect becomes primary,
		// or failing that the first equip effect. It is removed from both lists so it is not
		// listed twice.
		if (_primaryEffect == null )
		{
			_primaryEffect = _primaryEffect ?? 
			    _additionalAttackEffects.FirstOrDefault() ?? 
			    _additionalEffects.FirstOrDefault();
			_additionalAttackEffects.Remove(_primaryEffect);
			_additionalEffects.Remove(_primaryEffect);
		}
		
		// With no effects at all, the text is cleared and the panel hides. The lists are already
		// empty here, so no reset is needed.
		if (_primaryEffect == null)
		{
			ModifiersText.text = string.Empty;
			return false;
		}
		StringBuilder sb = new StringBuilder();
		
		sb.AppendFormat("<size=22><b>{0}</b></size>", _primaryEffect.GetDescriptionString());
		if (_additionalAttackEffects.Count > 0)
		{
			sb.AppendFormat("<color={0}>", TextColor.ToHexString());
			for (int i = 0; i < _additionalAttackEffects.Count; i++)
			{
				IEntityEffect neff = _additionalAttackEffects[i];
				if (neff == null) continue;
				sb.Append("\n");
				// A null comparer, or one with no effect under this key, yields null, and the
				// description is then given without comparison.
				IEntityEffect compEffect = comparer == null ? null : comparer.GetEffect(neff.GetEffectKey());
				sb.Append(neff.GetDescriptionString(compEffect));
			}
			sb.Append("</color>\n");
		}


		if (_additionalEffects.Count > 0)
		{	//Now add on the effects that are applied just by having it on.
			// The translated header is concatenated into the format string, so a brace in the
			// translation would break AppendFormat.
			sb.AppendFormat("\n<b><size=14>" + LocalizationUtilities.TryTranslation("UI/Tooltips/Effects on Equip") + "</size></b><color={0}>", TextColor.ToHexString());
			for (int i = 0; i < _additionalEffects.Count; i++)
			{
				IEntityEffect neff = _additionalEffects[i];
				if (neff == null) continue;
				sb.Append("\n");
				IEntityEffect compEffect = comparer == null ? null : comparer.GetEffect(neff.GetEffectKey());
				sb.Append(neff.GetDescriptionString(compEffect, true));
			}
			sb.Append("</color>\n");
		}

		ModifiersText.text = sb.ToString();
		// Resets the shared fields so the next call starts empty.
		_additionalEffects.Clear();
		_additionalAttackEffects.Clear();
		_primaryEffect = null;
		return true;
	}

	/// <summary>
	/// Sorts one item's effects into the three fields; a null item adds nothing.
	/// </summary>
	private void AccumulateEffectsOfItem(IItemComponentObject instance, EntityFluidEffectKey primaryKey)
	{
		if (instance == null) return;
		
		attackEffectBuffer.Clear();
		var attackEffectComponents = instance.GetComponents(attackEffectBuffer);
		for (var idx = 0; idx < attackEffectComponents.Count; idx++)
		{
			var attackEffectComponent = attackEffectComponents[idx];
			for (int i = 0; i < attackEffectComponent.Effects.Count; i++)
			{
				IEntityEffect eff = attackEffectComponent.Effects[i];
				// Attack effects whose key equals the primary key become primary, and all others
				// are listed as additional attack effects.
				if (eff.GetEffectKey() == primaryKey)
				{
					_primaryEffect = eff;
				}
				else
				{
					_additionalAttackEffects.Add(eff);
				}
			}
		}

		passiveEffectBuffer.Clear();
		var passiveDamageComponents =
			instance.GetComponents(passiveEffectBuffer);
		for (int i = 0; i < passiveDamageComponents.Count; i++)
		{
			ItemComponentEquipPassiveEffects pcomp = passiveDamageComponents[i];
			for (int j = 0; j < pcomp.Effects.Count; j++)
			{
				IEntityEffect pef = pcomp.Effects[j];
				EntityFluidEffectKey pefkey = pef.GetEffectKey();

				// A passive effect with an attack type is sorted as an attack effect only while no
				// primary has been found. Once a primary exists, or when the effect has no attack
				// type, it goes to the equip list.
				if (pefkey.AttackTypeKey != null && _primaryEffect == null)
				{
					if (pefkey.AttackTypeKey == primaryKey)
					{
						_primaryEffect = pef;
					}
					else
					{
						_additionalAttackEffects.Add(pef);
					}
				}
				else
				{
					_additionalEffects.Add(pef);
				}
			}
		}
	}

}
