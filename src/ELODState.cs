/// <summary>
/// Level-of-detail states; Medium is numbered 4, after Off and Uninitialized.
/// </summary>
public enum ELODState
{
    High = 0,
    Low = 1,
    Off = 2,
    Uninitialized = 3,
    Medium = 4,
}
