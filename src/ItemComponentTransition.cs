/*
 * Counts how long an item has stayed within a stat range, then turns it into another item. Each
 * transition listed in the sibling ItemComponentTransitionConfig gets a float in
 * TransitionAccumulatorList and a bit in TransitionsActiveBitfield, matched by index.
 * ApplyEffectTick is the authoritative step: it reads the storage's fluid effects, sets the bits
 * and fires transitions. ApplyPredictiveTick only advances the timers using the bits from the last
 * full state. Awake must run before either tick so the config is linked and the list length
 * matches.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[Name("Internal/Item Transition")]
public class ItemComponentTransition : ItemComponentBase
{
	private ItemComponentTransitionConfig _config;

	/// <summary>
	/// Bit i is set when transition i's source value was in range on the last authoritative tick. A
	/// ushort holds 16 bits, so only indices 0 to 15 can be flagged.
	/// </summary>
	[SFull]
	public ushort TransitionsActiveBitfield;

	[SFull]
	public readonly List<float> TransitionAccumulatorList = new List<float>();

	public override ItemComponentBase Clone()
	{
		ItemComponentTransition clone = new ItemComponentTransition();
		// The config reference is shared with the clone, not duplicated.
		clone._config = _config;
		clone.TransitionAccumulatorList.Clear();
		for (int i = 0; i < TransitionAccumulatorList.Count; i++)
		{
			clone.TransitionAccumulatorList.Add(TransitionAccumulatorList[i]);
		}
		clone.TransitionsActiveBitfield = TransitionsActiveBitfield;
		return clone;
	}

	public void CopyTo(ItemComponentTransition target)
	{
		ItemComponentTransition itemComponentTransition = target as ItemComponentTransition;
		if (itemComponentTransition == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentTransition");
			return;
		}
		itemComponentTransition._config = _config.TryClone();
		itemComponentTransition.TransitionsActiveBitfield = TransitionsActiveBitfield;
	}

	public override void Reset()
	{
		_config = null;
		if (TransitionAccumulatorList != null)
		{
			TransitionAccumulatorList.Clear();
		}
		TransitionsActiveBitfield = 0;
	}

	public override void WriteFrequent(uLink.BitStream stream)
	{
	}

	public override void ReadFrequent(uLink.BitStream stream)
	{
	}

	/// <summary>
	/// Wire layout: int32 count, that many singles, then the uint16 bitfield. ReadFull reads the
	/// same fields in the same order.
	/// </summary>
	public override void WriteFull(uLink.BitStream stream)
	{
		stream.WriteInt32(TransitionAccumulatorList.Count);
		for (int i = 0; i < TransitionAccumulatorList.Count; i++)
		{
			stream.WriteSingle(TransitionAccumulatorList[i]);
		}
		stream.WriteUInt16(TransitionsActiveBitfield);
	}

	public override void ReadFull(uLink.BitStream stream)
	{
		// The count comes from the stream, so the list takes the sender's length even if it
		// differs from the local config until the next Awake.
		int count = stream.ReadInt32();
		TransitionAccumulatorList.Clear();
		for (int i = 0; i < count; i++)
		{
			TransitionAccumulatorList.Add(stream.ReadSingle());
		}
		TransitionsActiveBitfield = stream.ReadUInt16();
	}

	public List<EntityStatResourceTransition> GetTransitions()
	{
		return _config.Transitions;
	}

	/// <summary>
	/// Pads the list with zeros or trims from the end until it has one entry per configured
	/// transition, since both ticks index it by transition position. Example: 2 saved timers and 3
	/// transitions gives [a, b, 0].
	/// </summary>
	public override void Awake(ItemObject item, bool firstCreation)
	{
		_config = item.GetComponent<ItemComponentTransitionConfig>();
		while (TransitionAccumulatorList.Count < _config.Transitions.Count)
		{
			TransitionAccumulatorList.Add(0f);
		}
		while (TransitionAccumulatorList.Count > _config.Transitions.Count)
		{
			TransitionAccumulatorList.RemoveAt(TransitionAccumulatorList.Count - 1);
		}
	}

	/// <summary>
	/// Returns 10000 when a transition gave a result item this tick, otherwise 0.
	/// </summary>
	public int ApplyEffectTick(ItemObject Item, Inventory storage, float deltaTime)
	{
		int result = 0;
		if (_config.Transitions == null)
		{
			return 0;
		}
		// All bits are cleared first, so a transition that is skipped below, or never reached
		// after an early return, reads as inactive.
		TransitionsActiveBitfield = 0;
		for (int i = 0; i < _config.Transitions.Count; i++)
		{
			EntityStatResourceTransition entityStatResourceTransition = _config.Transitions[i];
			if (entityStatResourceTransition == null || entityStatResourceTransition.SourceEffectType == null)
			{
				continue;
			}
			EntityStats stats = storage.Stats;
			if (stats == null)
			{
				ProcessInactive(i, entityStatResourceTransition, deltaTime);
				continue;
			}
			IEntityFluidEffect fluidEffect = stats.GetFluidEffect(entityStatResourceTransition.SourceEffectType);
			if (fluidEffect == null)
			{
				ProcessInactive(i, entityStatResourceTransition, deltaTime);
				continue;
			}
			float value = fluidEffect.GetValue(recalc: true);
			float accumulated = TransitionAccumulatorList[i];
			// The range is inclusive at both ends. Example: with Min 0, Max 10 and
			// RequiredDuration 5, a value of 10 ticked at deltaTime 0.5 fires on the tenth tick.
			if (value <= entityStatResourceTransition.MaxValue && value >= entityStatResourceTransition.MinValue)
			{
				SetActiveFlag(i, active: true);
				accumulated += deltaTime;
				if (accumulated >= entityStatResourceTransition.RequiredDuration)
				{
					// The stack size is read before any reduction, so the result count uses the
					// full original stack when TransitionStack is set.
					int stackSize = Item.StackSize;
					if (entityStatResourceTransition.DestroySelf)
					{
						Item.ReduceStackSize((!entityStatResourceTransition.TransitionStack) ? 1 : stackSize);
						storage.PurgeEmptyItems();
					}
					if (entityStatResourceTransition.ResultItemGenerator != null)
					{
						Singleton<GlobalItemManager>.Instance.GiveItem(entityStatResourceTransition.ResultItemGenerator, (!entityStatResourceTransition.TransitionStack) ? 1 : stackSize, storage);
						result += 10000;
					}
					TransitionAccumulatorList[i] = 0f;
					// Only one transition can fire per call. The loop stops here, and later
					// transitions keep their timers untouched until the next tick.
					return result;
				}
				TransitionAccumulatorList[i] = Mathf.Max(0f, accumulated);
				continue;
			}
			ProcessInactive(i, entityStatResourceTransition, deltaTime);
		}
		return result;
	}

	/// <summary>
	/// Advances the timers between authoritative ticks using the replicated bits, without reading
	/// stats, so it never fires a transition. Flagged entries add deltaTime and unflagged ones
	/// decay through ProcessInactive.
	/// </summary>
	public void ApplyPredictiveTick(float deltaTime)
	{
		for (int i = 0; i < _config.Transitions.Count; i++)
		{
			EntityStatResourceTransition transition = _config.Transitions[i];
			if (transition == null)
			{
				continue;
			}
			if (GetActiveFlag(i))
			{
				TransitionAccumulatorList[i] += deltaTime;
			}
			else
			{
				ProcessInactive(i, transition, deltaTime);
			}
		}
	}

	/// <summary>
	/// A positive FallOff drains the timer at that rate per second, a negative FallOff resets it at
	/// once, and zero keeps it. Example: timer 2, deltaTime 0.5, FallOff 2 gives 1. The result is
	/// clamped at 0.
	/// </summary>
	private void ProcessInactive(int index, EntityStatResourceTransition transition, float deltaTime)
	{
		float accumulated = TransitionAccumulatorList[index];
		if (transition.FallOff > 0f && accumulated > 0f)
		{
			accumulated -= deltaTime * transition.FallOff;
		}
		else if (transition.FallOff < 0f)
		{
			accumulated = 0f;
		}
		TransitionAccumulatorList[index] = Mathf.Max(0f, accumulated);
		SetActiveFlag(index, active: false);
	}

	/// <summary>
	/// An index of 16 or more logs an error and leaves the bitfield as it was. Example: index 3
	/// sets or clears mask 8.
	/// </summary>
	public void SetActiveFlag(int index, bool active)
	{
		if (index >= 16)
		{
			Debug.LogError("Unsupported number of transitions on item");
		}
		else if (active)
		{
			TransitionsActiveBitfield = (ushort)(TransitionsActiveBitfield | (1 << index));
		}
		else
		{
			TransitionsActiveBitfield = (ushort)(TransitionsActiveBitfield & ~(1 << index));
		}
	}

	public bool GetActiveFlag(int index)
	{
		return (TransitionsActiveBitfield & (1 << index)) > 0;
	}

	public override EToolTipPanel? GetTooltipPanel()
	{
		return EToolTipPanel.TransitionsPanel;
	}
}
