/// <summary>
/// Event payload carrying one alert string; Clone returns a new instance holding the same string
/// reference.
/// </summary>
public class EntityEventDataAlertMessage : EntityEventData {
	public string String;

	public EntityEventDataAlertMessage() {
		
	}

    #region "Shared data"
	
	public EntityEventDataAlertMessage Clone() {
		EntityEventDataAlertMessage clone = new EntityEventDataAlertMessage();
		clone.String = this.String;

		return clone;
	}
    #endregion
}
