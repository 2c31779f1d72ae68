/// <summary>
/// Bits of ItemComponentAmberProtectionStorage.IsProtected (a byte field, so these are byte
/// constants). Bit 1 marks the item as protected; 0 is unprotected.
/// </summary>
public static class AmberProtectionLevel
{
    public const byte IsComplete = 2;
}
