using System.Collections.Generic;

/// <summary>
/// A queue of things we need to send to managers
/// </summary>
public class ItemSerializationQueue
{
	/// <summary>
	/// Do we need to send a baseline of the item
	/// </summary>
	public bool Baseline = false;
	/// <summary>
	/// Components whose frequently changing data we need to send 
	/// </summary>
	public HashSet<ItemComponentBase> ComponentFrequent = null;
	/// <summary>
	/// Stuff that DOESNT SERIALIZE
	/// The itemupdate data: we can changed colors, etc. 
	/// </summary>
	public bool ItemUpdate = false;
	/// <summary>
	/// If we need a full replacement data sync (for updating, non-baseline)
	/// </summary>
	public bool ItemFullData = false;
	/// <summary>
	/// Set with the other flags; Reset returns it to false.
	/// </summary>
	public bool AllComponentsFrequent = false;

	/// <summary>
	/// Forces the clients to reequip a newly added or changed visible components
	/// </summary>
	public bool ForceReEquip = false;

	public void Reset()
	{
		// The set is made once and then reused, so pooled queues keep their allocation.
		if( ComponentFrequent == null )
		{
			ComponentFrequent = new HashSet<ItemComponentBase>();
		}

		ComponentFrequent.Clear();


		Baseline = false;
		ItemUpdate = false;
		ItemFullData = false;
		ForceReEquip = false;
		AllComponentsFrequent = false;
	}

	public void AddComponentFrequentUpdate( ItemComponentBase comp )
	{
		// Reset must have run first, or the set is null here.
		ComponentFrequent.Add( comp );
	}
}
