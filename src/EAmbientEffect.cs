/// <summary>
/// Eight ambient effect kinds, from Radiation at 0 to Heat at 7.
/// </summary>
public enum EAmbientEffect
{
	Radiation,
	Cold,
	Health,
	Starvation,
	Suffocation,
	Burning,
	Poison,
	Heat
}
