/// <summary>
/// Five cast impact outcomes, from Nothing at 0 to Invalid at 4.
/// </summary>
[SDKEnum]
public enum ECastImpactResult
{
	Nothing,
	Standard,
	Crushing,
	Minor,
	Invalid
}
