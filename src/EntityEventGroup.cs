using System;
using System.Collections.Generic;

using ParadoxNotion.Design;

/// <summary>
/// Ordered list of events that can be cloned deeply.
/// </summary>
[Serializable]
[SDKScript]
[AOTClone(PublicOnly = true, RecursiveClone = true, DoCopy = false)]
public class EntityEventGroup {
	[AllowDerived]
	public List<EntityEventData>	Events;

	public EntityEventGroup() {
		Events = new List<EntityEventData>();
	}
	
	public EntityEventGroup( EntityEventData item ) {
		// The list is sized for one item; a null item is stored as it is.
		this.Events = new List<EntityEventData>( 1 )
		{	item
		};
	}

	/// <summary>
	/// Clone this instace of the effect.
	/// </summary>
	/// <returns>A clone of this effect instance.</returns>
	public virtual EntityEventGroup Clone() { 
		EntityEventGroup clone = new EntityEventGroup();

		clone.Events.Clear();
		// Each event is cloned through TryClone, so a null entry breaks the clone.
		for ( int i = 0; i < Events.Count; i++ )
			clone.Events.Add( Events[i].TryClone() );
		return clone;
	}

	/// <summary>
	/// Convinience method for creation and initialisation.
	/// </summary>
	public EntityEventGroup Add( EntityEventData data ) {
		// Returns this so calls can be chained; data is added by reference.
		Events.Add(data);
		return this;
	}
}
