/*
 * Passes a loot roll on to its child node only when the spawn source's level, rarity and every
 * additional filter accept it.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;

public class LootTreeSourceFilterNode : LootTreeNodeBase
{
	public int LevelMin = 0;
	public int LevelMax = 9999;
	public RarityMask RarityMask = new RarityMask();

	[ReorderableList]
	[AllowDerived]
	public List<IMutatorMask> AdditionalFilters = new List<IMutatorMask>();


	[AllowDerived]
	public LootTreeNodeBase LootTree = null;

	public override void ExecuteLootRoll( HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData )
	{
		// Both bounds are inclusive, so the defaults admit levels 0 through 9999.
		if( !Mathfx.BetweenInclusive( sourceData.Level, LevelMin, LevelMax ) )
		{
			return;
		}

		if( !RarityMask.SatisfiedBy( sourceData.Rarity ) )
		{
			return;
		}

		/// each additional filter requires NOT failing to continue this node.
		for( int i=0; i<AdditionalFilters.Count; ++i )
		{
			// The loop stops at the first failing filter, so later filters are not evaluated and
			// draw nothing from random.
			if( !AdditionalFilters[i].SatisfiedBy( sourceData, random ) )
			{
				return;
			}
		}

		if( LootTree != null )
		{
			LootTree.ExecuteLootRoll( random, items, sourceData );
		}
	}
}
