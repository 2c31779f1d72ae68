/// <summary>
/// Seven fluid modifier types, from Continuous at 0 through Equalibrium at 6.
/// </summary>
public enum EEntityEffectFluidModifierType
{
	Continuous,
	ImpactMultiplier,
	ImpactOffset,
	AddValuePure,
	AddValueWithMods,
	SetValuePure,
	Equalibrium
}
