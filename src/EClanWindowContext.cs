/// <summary>
/// Seven clan window contexts, from None at 0 through FocusedMember at 6.
/// </summary>
public enum EClanWindowContext
{
	None,
	Roster,
	ClansList,
	Applications,
	Administration,
	FocusedClan,
	FocusedMember
}
