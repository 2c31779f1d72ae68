/*
 * Holds the list of stat-driven transitions an item can undergo, and makes sure the item also
 * carries the ItemComponentTransition that keeps their timers. The runtime component finds this
 * config in its Awake, so this list decides how many timers exist. No data is sent over the
 * network.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

[AOTRequireComponent(Type = typeof(ItemComponentTransition))]
public class ItemComponentTransitionConfig : ItemComponentBase
{
	[AllowDerived]
	public List<EntityStatResourceTransition> Transitions = new List<EntityStatResourceTransition>();

	public override ItemComponentBase Clone()
	{
		ItemComponentTransitionConfig clone = new ItemComponentTransitionConfig();
		// Clone shares the transition entries with the source, while CopyTo passes each one
		// through TryClone.
		clone.Transitions.Clear();
		for (int i = 0; i < Transitions.Count; i++)
		{
			clone.Transitions.Add(Transitions[i]);
		}
		return clone;
	}

	public void CopyTo(ItemComponentTransitionConfig target)
	{
		ItemComponentTransitionConfig itemComponentTransitionConfig = target as ItemComponentTransitionConfig;
		if (itemComponentTransitionConfig == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentTransitionConfig");
			return;
		}
		itemComponentTransitionConfig.Transitions.Clear();
		for (int i = 0; i < Transitions.Count; i++)
		{
			itemComponentTransitionConfig.Transitions.Add(Transitions[i].TryClone());
		}
	}

	/// <summary>
	/// Adds a transition component only when none exists yet, keeping one per item. The new
	/// component is Reset before it is added.
	/// </summary>
	public override void ConstructRequiredComponents(ItemObject item)
	{
		ItemComponentTransition existing = item.GetComponent<ItemComponentTransition>();
		if (existing != null)
		{
			return;
		}
		ItemComponentTransition transition = new ItemComponentTransition();
		transition.Reset();
		item.AddUniqueComponent(transition);
	}

	public override void Reset()
	{
		if (Transitions != null)
		{
			Transitions.Clear();
		}
	}

	public override void WriteFrequent(uLink.BitStream stream)
	{
	}

	public override void ReadFrequent(uLink.BitStream stream)
	{
	}

	public override void WriteFull(uLink.BitStream stream)
	{
	}

	public override void ReadFull(uLink.BitStream stream)
	{
	}
}
