/// <summary>
/// History entry pairing a fluid entity time with a byte state index.
/// </summary>
public struct EquipProxyEventHistoryRecord
{
    public float EntityTimeFluid;
    public byte StateIndex;
}
