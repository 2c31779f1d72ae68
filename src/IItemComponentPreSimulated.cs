/// <summary>
/// Equip pre-simulation hook taking a time delta, input controls by reference and the equip
/// session.
/// </summary>
public interface IItemComponentPreSimulated
{
	void PreSimulateEquip(float delta, ref InputControls input, EquipSession session);
}
