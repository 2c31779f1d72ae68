/// <summary>
/// Clan ranks ordered None, Applicant, Recruit, Officer, Admin, valued 0 to 4.
/// </summary>
public enum EClanRank
{
	None,
	Applicant,
	Recruit,
	Officer,
	Admin
}
