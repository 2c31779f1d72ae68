/// <summary>
/// Server game modes, where Survival at 0 is the only member.
/// </summary>
public enum EServerGameMode
{
    Survival = 0,
}
