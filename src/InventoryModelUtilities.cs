/// <summary>
/// Slot index ranges shared by the generic inventory layouts.
/// </summary>
public static class InventoryModelUtilities
{
    /// <summary>
    /// Player inventories: hotbar 0 to 7, gear 8 to 15 (head to fuel, see ESlotType), backpack from 36.
    /// </summary>
    public enum EGenericInventorySlotType
    {
        PlayerGear_First = 8,
        PlayerGear_End = 15,
    }
}
