/*
 * Event payload that only names an event type; EventType reads and writes ExplicitEventType, and
 * Clone copies it to a new instance.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EntityEventDataRaiseEvent : EntityEventData, IEventTypeEventData
{	
	/// <summary>
	/// Stays None until a caller sets it.
	/// </summary>
	public EEntityEventType		ExplicitEventType = EEntityEventType.None;
	
	public EntityEventDataRaiseEvent() {
	}


	public EntityEventDataRaiseEvent Clone() {
		EntityEventDataRaiseEvent clone = new EntityEventDataRaiseEvent();
		clone.ExplicitEventType = this.ExplicitEventType;
		return clone;
	}
	
	public EEntityEventType EventType {
		get {
			return ExplicitEventType;
		}
		set {
			ExplicitEventType = value;
		}
	}
}
