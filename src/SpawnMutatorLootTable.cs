/*
 * Generates one loot tree and assigns it as LootConfig on whichever of AnimalStatManager,
 * ResourceNodeOneRoll and LootOnPickup the object carries.
 */
using UnityEngine;
using ParadoxNotion.Design;

[Name("Loot Table Picker")]
public class SpawnMutatorLootTable : SpawnMutatorBase
{
    public IMutatorGenerator<LootTree> Value;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random )
    {
        if (Value == null)
            return;

        // Drawn once, so every component present gets the same tree. A null result is still
        // written.
        LootTree loot = Value.GenerateValue(sourceData, random);
        AnimalStatManager animalStats = go.GetComponent<AnimalStatManager>();
        if (animalStats != null)
        {
            animalStats.LootConfig = loot;
        }

        ResourceNodeOneRoll oneRoll = go.GetComponent<ResourceNodeOneRoll>();
        if (oneRoll != null)
        {
            oneRoll.LootConfig = loot;
        }

        LootOnPickup onPickup = go.GetComponent<LootOnPickup>();
        if (onPickup != null)
        {
            onPickup.LootConfig = loot;
        }
    }
}
