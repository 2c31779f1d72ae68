/// <summary>
/// Vehicle rotation lock levels: unrestricted, then root, equip and headlook locks.
/// </summary>
public enum EVehicleRotationLockLevel
{
    Unrestricted = 0,
    RootLocked = 1,
    EquipLocked = 2,
    HeadlookLocked = 3,
}
