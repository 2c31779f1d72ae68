/// <summary>
/// Item component used with equip event data.
/// </summary>
public interface IItemComponentUseable
{
	void Use(EquipEventData data);
}
