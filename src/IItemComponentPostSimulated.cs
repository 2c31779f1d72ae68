/// <summary>
/// Equip post-simulation hook taking a time delta, input controls by reference and the equip
/// session.
/// </summary>
public interface IItemComponentPostSimulated
{
	void PostSimulateEquip(float delta, ref InputControls input, EquipSession session);
}
