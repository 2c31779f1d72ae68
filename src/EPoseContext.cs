/// <summary>
/// Contexts an item pose is used in: world item, icon, crafting icon and in hands.
/// </summary>
public enum EPoseContext
{
    WorldItem = 0,
    Icon = 1,
    CraftingIcon = 2,
    InHands = 3,
}
