/// <summary>
/// Event payload recording a fluid effect key with its old and new values; Clone copies all three,
/// sharing the same key reference.
/// </summary>
public class EntityEventDataPlayerStatChange : EntityEventData {
	public EntityFluidEffectKey EffectKey;
	public float				OldValue;
	public float				NewValue;


	public EntityEventDataPlayerStatChange() {
	}
	
    #region "Shared data"
	
	public EntityEventDataPlayerStatChange Clone() {
		EntityEventDataPlayerStatChange clone = new EntityEventDataPlayerStatChange();
		clone.EffectKey = this.EffectKey;
		clone.OldValue = this.OldValue;
		clone.NewValue = this.NewValue;
		return clone;
	}
	
    #endregion
}
