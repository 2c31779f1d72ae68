/// <summary>
/// Byte-backed enum telling static item states from dynamic ones.
/// </summary>
public enum EItemStateType : byte
{
    Static = 0,
    Dynamic = 1,
}
