/*
 * Writes the fixed Table as LootConfig on whichever of the three loot components exist. It uses no
 * generator or random source, and a null Table is written as null.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("Loot Table Static")]
public class SpawnMutatorLootTableStatic : SpawnMutatorBase
{
    public LootTree Table;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        AnimalStatManager animalStats = go.GetComponent<AnimalStatManager>();
        if (animalStats != null)
        {
            animalStats.LootConfig = Table;
        }

        ResourceNodeOneRoll oneRoll = go.GetComponent<ResourceNodeOneRoll>();
        if (oneRoll != null)
        {
            oneRoll.LootConfig = Table;
        }

        LootOnPickup onPickup = go.GetComponent<LootOnPickup>();
        if (onPickup != null)
        {
            onPickup.LootConfig = Table;
        }
    }
}
