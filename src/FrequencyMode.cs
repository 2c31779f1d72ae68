/// <summary>
/// Frequency widths: narrow, wide and ultra wide.
/// </summary>
public enum FrequencyMode
{
    Narrow = 0,
    Wide = 1,
    UltraWide = 2,
}
