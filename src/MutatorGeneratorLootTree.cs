/*
 * Returns the assigned loot tree, whatever the source, random source or weight.
 */
using ParadoxNotion.Design;
using UnityEngine;

[Name("Literal/Loot Tree")]
public class MutatorGeneratorLootTree : IMutatorGenerator<LootTree>
{
    public LootTree Tree;
    
    public LootTree GenerateValue(SpawnEventSourceData source, HurtRandom random, float weight)
    {
        return Tree;
    }
}
