/*
 * Item component that, during construction, gives an item a generated name override seeded from
 * the spawn-source configuration that produced it. It carries no network state, so all four
 * serialization methods are empty.
 */
using System;
using uLink;
using ParadoxNotion.Design;

/// <summary>
/// This generates a name and applies an override based on the provided seed
/// </summary>
[Serializable]
[AOTRequireComponentAttribute(Remove = true)]
[SDKScript]
public class ItemComponentGenerateName : ItemComponentBase
{
    public ItemNameGenerator NameGenerator;

    public ItemComponentGenerateName()
        : base()
    {
    }

    public override void Reset()
    {
        NameGenerator = null;
    }

    public override void WriteFrequent(BitStream stream)
    {
        // Nothing serializes
    }

    public override void ReadFrequent(BitStream stream)
    {
        // Nothing serializes
    }

    public override void WriteFull(BitStream stream)
    {
    }

    public override void ReadFull(BitStream stream)
    {
    }

    public override void ConstructRequiredComponents(ItemObject item)
    {
        // Returns without change when there is no generator or the item has no generation history
        // or configuration block; only spawn-source configurations get past the next check.
        if (NameGenerator == null || !item.HasGenerationHistory() || item.GenerationHistory.GenerationConfigurationBlock == null)
            return;

        var spawnSource = item.GenerationHistory.GenerationConfigurationBlock as ItemGeneratorConfigurationBlockSpawnSource;
        if (spawnSource == null)
            return;
        // The item's own name key is passed as the base, and the generated key is written onto the
        // item's name-override component.
        var nameKey = NameGenerator.GenerateName(spawnSource.Seed, item.GetNameKey());
        var nameComponent = item.AddUniqueComponent<ItemComponentNameOverride>();
        nameComponent.NameKey = nameKey;
    }
}
