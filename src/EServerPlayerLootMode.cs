/// <summary>
/// Player loot modes, from None through backpack-only with zero to three extras, up to Everything
/// or DestroyAll.
/// </summary>
public enum EServerPlayerLootMode
{
    None = 0,
    BackpackOnly = 1,
    BackpackOnlyPlusOne = 2,
    BackpackOnlyPlusTwo = 3,
    BackpackOnlyPlusThree = 4,
    Everything = 5,
    DestroyAll = 6,
}
