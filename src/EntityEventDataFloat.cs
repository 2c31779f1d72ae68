/*
 * Event payload holding one float and an event type; the EventType property reads and writes
 * ExplicitEventType, and ToString joins the type and the value.
 */
using System;

using UnityEngine;

[Serializable]
public class EntityEventDataFloat : EntityEventData, IEventTypeEventData {
	public float				 Value = 0;
	public EEntityEventType		 ExplicitEventType = EEntityEventType.None;

	public EntityEventDataFloat() {
	}

	public EntityEventDataFloat Clone() {
		EntityEventDataFloat clone = new EntityEventDataFloat();
		clone.Value = this.Value;
		clone.ExplicitEventType = this.ExplicitEventType;
		return clone;
	}

	#region IEntityEventData implementation
	public EEntityEventType EventType { get { return ExplicitEventType; } set { ExplicitEventType = value; } }
	#endregion

	/// <summary>
	/// The type name and the value are joined with a single space between them.
	/// </summary>
	public override string ToString ()
	{
		return this.EventType + " " + this.Value;
	}
}
