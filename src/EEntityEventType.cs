/// <summary>
/// Seventeen entity event types; None is 14, not 0, sitting between Mitigated and PickedUp.
/// </summary>
[SDKEnum]
public enum EEntityEventType
{
	Die,
	Damaged,
	Mined,
	Explode,
	Freeze,
	Overheat,
	Ignite,
	Unhealthy,
	Repaired,
	EffectEvent,
	Disassembled,
	Disassembling,
	EquipStatChanged,
	Mitigated,
	None,
	PickedUp,
	Respawn
}
