/// <summary>
/// Rarity filter: a rarity passes when its bit, 1 &lt;&lt; rarity, is clear in Value, so 0 admits
/// every rarity and -1 admits none.
/// </summary>
public class RarityMask : EnumMask<ERarity>, IMutatorMask
{
    public bool SatisfiedBy(SpawnEventSourceData sourceData, HurtRandom random)
    {
        return SatisfiedBy(sourceData.Rarity);
    }

    public override bool SatisfiedBy(ERarity enumVal)
    {
        return (~Value) == (~Value | (1 << ((byte)enumVal)));
    }
}
