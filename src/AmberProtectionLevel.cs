/// <summary>
/// Bits of ItemComponentAmberProtectionStorage.IsProtected.
/// </summary>
[System.Flags]
public enum AmberProtectionLevel : byte
{
    None = 0,
    IsProtected = 1,
    IsComplete = 2,
}
