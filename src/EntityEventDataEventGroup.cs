/*
 * Event payload bundling a list of event data entries; Clone fills a fresh list by passing each
 * entry through TryClone, keeping their order.
 */
using System.Collections.Generic;

using ParadoxNotion.Design;

public class EntityEventDataEventGroup : EntityEventData
{	
	[AllowDerived]
	public List<EntityEventData> EventGroup = new List<EntityEventData>();
	
	public EntityEventDataEventGroup() {
	}

	public EntityEventDataEventGroup Clone() {
		EntityEventDataEventGroup clone = new EntityEventDataEventGroup();
		clone.EventGroup.Clear();
		for ( int i = 0; i < EventGroup.Count; i++ )
			clone.EventGroup.Add( EventGroup[i].TryClone() );
		return clone;
	}
}
