/// <summary>
/// Holds the loot table that the spawn mutators set on a spawned pickup.
/// </summary>
public class LootOnPickup : HurtMonoBehavior
{
    public LootTree LootConfig { get; set; }
}
