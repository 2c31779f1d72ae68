/// <summary>
/// Three spawn alignment choices, None, Velocity and HitNormal, valued 0 to 2.
/// </summary>
public enum EImpactSpawnAlignment
{
	None,
	Velocity,
	HitNormal
}
