/// <summary>
/// Outcome of a move test: valid, valid through a swap, invalid, or invalid for lack of space.
/// </summary>
public enum EMoveTestResult
{
    Valid = 0,
    ValidSwap = 1,
    Invalid = 2,
    InvalidNoSpace = 3,
}
