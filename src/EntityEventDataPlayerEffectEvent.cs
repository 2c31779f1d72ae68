/// <summary>
/// Event payload carrying one player effect event type; Clone returns a new instance with that
/// value copied.
/// </summary>
public class EntityEventDataPlayerEffectEvent : EntityEventData {
	public EPlayerEffectEvent EffectEventType;
	
	public EntityEventDataPlayerEffectEvent() {
	}
	
    #region "Shared data"
		
	public EntityEventDataPlayerEffectEvent Clone() {
		EntityEventDataPlayerEffectEvent clone = new EntityEventDataPlayerEffectEvent();
		clone.EffectEventType = this.EffectEventType;
		return clone;
	}

    #endregion
}
