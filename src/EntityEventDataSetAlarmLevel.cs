/// <summary>
/// Event payload carrying an alarm level and alert text; Clone returns a new instance with both
/// values copied.
/// </summary>
public class EntityEventDataSetAlarmLevel : EntityEventData {
	public int				AlarmLevel;
	public string			AlertString;
	
	public EntityEventDataSetAlarmLevel() {
		
	}
	
    #region "Shared data"
	
	public EntityEventDataSetAlarmLevel Clone() {
		EntityEventDataSetAlarmLevel clone = new EntityEventDataSetAlarmLevel();
		clone.AlarmLevel = this.AlarmLevel;
		clone.AlertString = this.AlertString;
		return clone;
	}
	
    #endregion
}
