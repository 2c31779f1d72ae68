/// <summary>
/// Three states of a SAM site, from dormant to attacking.
/// </summary>
public enum SAMSiteState
{
	Dormant,
	Alert,
	Attacking
}
