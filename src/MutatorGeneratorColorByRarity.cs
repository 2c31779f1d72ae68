/*
 * Returns one of five colours set in the inspector, chosen by the spawn source's rarity. The
 * random source and weight are ignored, and a rarity outside the five cases gets the Common
 * colour.
 */
using ParadoxNotion.Design;
using UnityEngine;

[SDKScript]
[Name("Color/Color By Rarity")]
public class MutatorGeneratorColorByRarity : IMutatorGenerator<Color>
{
    /// <summary>
    /// Each colour is returned as set, alpha included.
    /// </summary>
    public Color Common;
    public Color Uncommon;
    public Color Rare;
    public Color Legendary;
    public Color Unique;
    
    public Color GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        switch (source.Rarity)
        {
            case ERarity.Common:
                return Common;
            case ERarity.Uncommon:
                return Uncommon;
            case ERarity.Rare:
                return Rare;
            case ERarity.Legendary:
                return Legendary;
            case ERarity.Unique:
                return Unique;
            default:
                return Common;
        }
    }
}
