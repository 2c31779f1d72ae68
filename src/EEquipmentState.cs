/// <summary>
/// Nine equipment states, from None at 0 through PostFire at 8.
/// </summary>
public enum EEquipmentState
{
	None,
	Reload,
	Fire,
	Drawback,
	Equip,
	Idle,
	GoodHit,
	BadHit,
	PostFire
}
