/*
 * Builds an item name by putting a prefix in front of the original name and a suffix after it,
 * both drawn with a HurtRandom created from the seed.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/NameGenerator")]
public class ItemNameGenerator : HurtDataBaseScriptableObject
{
    public List<string> Prefixes;
    public List<string> Suffixes;

    public string GenerateName(ushort seed, string originalName)
    {
        var rand = new HurtRandom((int) seed);
        // The prefix is drawn before the suffix, so both come from the same sequence of draws.
        var randomPrefix = Prefixes[rand.Range(0, Prefixes.Count - 1)];
        var randomSuffix = Suffixes[rand.Range(0, Suffixes.Count - 1)];

        // A space follows the prefix but the suffix is joined directly, so prefix "Old", name
        // "Axe" and suffix " of Ash" give "Old Axe of Ash".
        return $"{randomPrefix} {originalName}{randomSuffix}";
    }
    
}
