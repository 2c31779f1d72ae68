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
        PlayerHotbar_First = 0,
        PlayerHotbar_End = 7,
        PlayerGear_First = 8,
        PlayerGear_End = 15,
        PlayerBackpack_First = 36,
    }
}
