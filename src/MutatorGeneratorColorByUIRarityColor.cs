/*
 * Takes the colour for the source's rarity from the shared UI builder, so it follows the global UI
 * rarity colours rather than fields on this generator. The random source and weight are unused.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Color/Color By UI Rarity Color")]
[SDKScript]
public class MutatorGeneratorColorByUIRarityColor : IMutatorGenerator<Color>
{
    public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        // The builder is fetched through RuntimeAssetManager on every call, so later changes to
        // its colours show up in new values.
        var builder = Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder;
        switch (source.Rarity)
        {
                case ERarity.Common:
                    return builder.GlobalCommonColor;
                case ERarity.Uncommon:
                    return builder.GlobalUncommonColor;
                case ERarity.Rare:
                    return builder.GlobalRareColor;
                case ERarity.Legendary:
                    return builder.GlobalLegendaryColor;
                case ERarity.Unique:
                    return builder.GlobalUniqueColor;
                // A rarity without a case gets magenta.
                default:
                    return Color.magenta;
        }
    }
}
