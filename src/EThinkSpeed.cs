/// <summary>
/// Think rates, listed Slow, Normal, Fast, then Frame.
/// </summary>
public enum EThinkSpeed
{
    Slow = 0,
    Normal = 1,
    Fast = 2,
    Frame = 3,
}
