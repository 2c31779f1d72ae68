/// <summary>
/// Accepts an EquipTickedState through a single SetState call.
/// </summary>
public interface IEquipTaskSetParent
{
	void SetState(EquipTickedState state);
}
