/*
 * Consumable use: on the server it optionally takes one unit from the stack and applies each
 * listed effect to the user's stats. Other non-replay sources only play an eating sound.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;
using uLink;
using BitStream = uLink.BitStream;

[Name("Effects/OnUse Effects")]
public class ItemComponentOnUseEffects : ItemComponentBase, IItemComponentUseable
{
	public bool ConsumeItemOnUse = true;

	[AllowDerived]
	public List<IEntityEffect> Effects = new List<IEntityEffect>();

	public override ItemComponentBase Clone()
	{
		// The clone gets its own list, but the effect objects in it are the same instances as in
		// the source.
		ItemComponentOnUseEffects itemComponentOnUseEffects = new ItemComponentOnUseEffects();
		itemComponentOnUseEffects.ConsumeItemOnUse = ConsumeItemOnUse;
		itemComponentOnUseEffects.Effects.Clear();
		for (int i = 0; i < Effects.Count; i++)
		{
			itemComponentOnUseEffects.Effects.Add(Effects[i]);
		}
		return itemComponentOnUseEffects;
	}

	public void CopyTo(ItemComponentOnUseEffects target)
	{
		ItemComponentOnUseEffects copyTarget = target as ItemComponentOnUseEffects;
		if (copyTarget == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentOnUseEffects");
		}
		else
		{
			copyTarget.ConsumeItemOnUse = ConsumeItemOnUse;
			copyTarget.Effects.Clear();
			for (int i = 0; i < Effects.Count; i++)
			{
				copyTarget.Effects.Add(Effects[i]);
			}
		}
	}

	public override void Reset()
	{
		ConsumeItemOnUse = false;
		if (Effects != null)
		{
			Effects.Clear();
		}
	}

	public override void WriteFrequent(BitStream stream)
	{
	}

	public override void ReadFrequent(BitStream stream)
	{
	}

	public override void WriteFull(BitStream stream)
	{
	}

	public override void ReadFull(BitStream stream)
	{
	}

	public void Use(EquipEventData data)
	{
		if (data.Session.ExecutionSource == EEventExecutionSource.StandardTickServer)
		{
			// When consuming, use only goes ahead if ReduceStackSize returns 1, so a stack that
			// cannot give up a unit applies no effects.
			if (ConsumeItemOnUse && data.Session.RootItem.ReduceStackSize(1) != 1)
			{
				Debug.LogWarning("Can't consume empty item.");
				return;
			}
			EntityStats stats = data.Session.Handler.RefCache.Stats;
			for (int i = 0; i < Effects.Count; i++)
			{
				// Effects are applied in list order.
				Effects[i].Apply(stats);
			}
			if (ConsumeItemOnUse)
			{
				// Storage is invalidated only when a unit was consumed.
				data.Session.RootItem.InvalidateStorage();
			}
		}
		else if (data.Session.ExecutionSource != EEventExecutionSource.ReplayTickClient)
		{
			// Non-server, non-replay use only plays the eat sound, so replays stay silent and
			// clients apply no effects.
			data.Session.Handler.RefCache.AudioManager.PlaySoundClientFootstepSource(ESoundGroupType.Eat);
		}
	}

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.EffectsOnConsumptionLabel;
	}
}
