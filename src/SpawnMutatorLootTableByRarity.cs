/*
 * Picks a loot tree by the spawn's rarity, falling back to lower tiers. It writes the result to
 * the same three loot components as the other loot pickers.
 */
using UnityEngine;
using ParadoxNotion.Design;

/// <summary>
/// Sets the loot table on an entity based on the rarity of its spawn data
/// </summary>
[Name("Loot Table Picker By Rarity")]
public class SpawnMutatorLootTableByRarity : SpawnMutatorBase
{
    public LootTree CommonLoot;
    public LootTree UncommonLoot;
    public LootTree RareLoot;
    public LootTree LegendaryLoot;
    public LootTree UniqueLoot;

    public override void ProcessBase(GameObject go, SpawnEventSourceData sourceData, HurtRandom random)
    {
        LootTree loot = null;
        // Each tier falls back downward. For example, Rare with RareLoot null and UncommonLoot set
        // yields UncommonLoot. Common has no fallback, so a null CommonLoot gives null. An
        // unlisted rarity logs an error and yields null.
        switch (sourceData.Rarity)
        {
            case ERarity.Common:
                loot = CommonLoot;
                break;
            case ERarity.Uncommon:
                loot = UncommonLoot ?? CommonLoot;
                break;
            case ERarity.Rare:
                loot = RareLoot ?? UncommonLoot ?? CommonLoot;
                break;
            case ERarity.Legendary:
                loot = LegendaryLoot ?? RareLoot ?? UncommonLoot ?? CommonLoot;
                break;
            case ERarity.Unique:
                loot = UniqueLoot ?? LegendaryLoot ?? RareLoot ?? UncommonLoot ?? CommonLoot;
                break;
            default:
                loot = null;
                Debug.LogError("sourceData had undefined rarity");
                break;
        }

        // Assignment happens even when loot is null, overwriting any existing LootConfig on these
        // components with null.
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
