/// <summary>
/// Tracked object categories: creature, player, machine, trap, or Uncategorized at 0.
/// </summary>
public enum ETrackedObject
{
    Uncategorized = 0,
    Creature = 1,
    Player = 2,
    Machine = 3,
    Trap = 4,
}
