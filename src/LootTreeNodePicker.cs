/// <summary>
/// ObjectPicker over loot tree nodes, with no members of its own.
/// </summary>
public class LootTreeNodePicker : ObjectPicker<LootTreeNodeBase>
{
}
