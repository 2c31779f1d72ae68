/// <summary>
/// Byte-backed equip type with None as 0 and Equipable as 1.
/// </summary>
public enum EEquipType : byte
{
	None,
	Equipable
}
