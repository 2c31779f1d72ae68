/// <summary>
/// Mutates an item from spawn source data and a random source, and gives a description text.
/// </summary>
[SDKScript]
public interface IItemMutator
{
	void Apply(ItemObject item, SpawnEventSourceData sourceData, HurtRandom random);

	string GetDescriptionText();
}
