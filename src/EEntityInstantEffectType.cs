/// <summary>
/// Three instant effect types: Impact at 0, Shock at 1, Damaged at 2.
/// </summary>
public enum EEntityInstantEffectType
{
	Impact,
	Shock,
	Damaged
}
