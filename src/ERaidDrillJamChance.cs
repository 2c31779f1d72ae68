/// <summary>
/// Jam chance levels for a raid drill: low, medium or high.
/// </summary>
public enum ERaidDrillJamChance
{
    Low = 0,
    Medium = 1,
    High = 2,
}
