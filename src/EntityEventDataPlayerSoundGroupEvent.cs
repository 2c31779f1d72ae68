/// <summary>
/// Event payload naming one sound group type; Clone returns a new instance holding the same sound
/// group value.
/// </summary>
public class EntityEventDataPlayerSoundGroupEvent : EntityEventData {
	public ESoundGroupType SoundGroup;
	
	public EntityEventDataPlayerSoundGroupEvent() {
		
	}
	
    #region "Shared data"
	
	public EntityEventDataPlayerSoundGroupEvent Clone() {
		EntityEventDataPlayerSoundGroupEvent clone = new EntityEventDataPlayerSoundGroupEvent();
		clone.SoundGroup = this.SoundGroup;
		return clone;
	}
    #endregion
}
