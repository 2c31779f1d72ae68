/// <summary>
/// Event payload pairing an ambient effect with a level; Clone builds a new instance with both
/// field values copied over.
/// </summary>
public class EntityEventDataAmbientEffectLevel : EntityEventData {
	public EAmbientEffect Effect;
	public float Level;
	
	public EntityEventDataAmbientEffectLevel() {
		
	}
	
    #region "Shared data"
	
	public EntityEventDataAmbientEffectLevel Clone() {
		EntityEventDataAmbientEffectLevel clone = new EntityEventDataAmbientEffectLevel();
		clone.Effect = this.Effect;
		clone.Level = this.Level;
		
		return clone;
	}
    #endregion
}
