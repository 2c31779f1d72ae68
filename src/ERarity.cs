/// <summary>
/// Byte-backed, from 0 to 4. Each member's localisation key is written out in its attribute.
/// </summary>
[SDKEnum]
public enum ERarity : byte
{
    [ExplicitLocalizationKey("ItemRarities/Common")]
    Common = 0,
    [ExplicitLocalizationKey("ItemRarities/Uncommon")]
    Uncommon = 1,
    [ExplicitLocalizationKey("ItemRarities/Rare")]
    Rare = 2,
    [ExplicitLocalizationKey("ItemRarities/Legendary")]
    Legendary = 3,
    [ExplicitLocalizationKey("ItemRarities/Unique")]
    Unique = 4,
    /// <summary>
    /// No rarity (shown without a tint); kept out of the 0 to 4 range.
    /// </summary>
    None = byte.MaxValue,
}
