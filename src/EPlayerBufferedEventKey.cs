/// <summary>
/// Keys for buffered player events, with explicit non-contiguous values: 1, then 8 to 15 for
/// equipment slots, then 25 for the vehicle seat.
/// </summary>
public enum EPlayerBufferedEventKey
{
    EquippedItem = 1,
    EquippedHeadSlot = 8,
    EquippedBodySlot = 9,
    EquippedLegSlot = 10,
    EquippedFeetSlot = 11,
    EquippedArmsSlot = 12,
    EquippedHandsSlot = 13,
    EquippedBackpackSlot = 14,
    EquippedFuelSlot = 15,
    VehicleSeat = 25,
}
