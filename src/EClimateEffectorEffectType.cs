/// <summary>
/// Four climate effector effect types: Standard, Sun, Raycast and LocalWind, valued 0 to 3.
/// </summary>
public enum EClimateEffectorEffectType
{
	Standard,
	Sun,
	Raycast,
	LocalWind
}
