using System.Collections.Generic;
using ParadoxNotion.Design;

[System.Serializable]
public class LootTreeNodeItemGeneratorContainer : LootTreeNodeBase
{
	public ItemGeneratorAsset RootItemContainer;
	public bool DropAsBlueprint = false;

	[AllowDerived]
	public LootTreeNodeBase ChildTree;

	/// <summary>
	/// Adds a single container entry instead of rolling its own items; ChildTree travels with the
	/// entry and is not rolled here. Random and source data go unused.
	/// </summary>
	public override void ExecuteLootRoll( HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData )
	{
		if( RootItemContainer == null )
		{
			return;
		}

		/// we add an item similar to how it works with asset configs but with the container to pass it it.
		items.Add( new LootConfigSimple
		{
			AsBlueprint = DropAsBlueprint,
			Count = 1,
			Item = RootItemContainer,
			ChildItemsTree = ChildTree
		} );
	}

	/// <summary>
	/// Validates ChildTree too, since ExecuteLootRoll never walks into it.
	/// </summary>
	public override void Validate()
	{
		base.Validate();
		if( ChildTree != null )
		{
			ChildTree.Validate();
		}
	}
}
