/// <summary>
/// Player effect events: damaged, hungry, well fed and dead.
/// </summary>
public enum EPlayerEffectEvent
{
    Damaged = 0,
    Hungry = 1,
    WellFed = 2,
    Dead = 3,
}
