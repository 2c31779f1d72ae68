/*
 * Rolls a referenced loot tree after passing its own success-chance check, and can force the new
 * loot to blueprints.
 */
using System.Collections.Generic;

public class LootTreeNodeSubtree : LootTreeNodeBase
{
	public LootTree LootTree;
	public bool ForceBlueprints = false;

	public override void ExecuteLootRoll( HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData )
	{
		// Skips when the draw exceeds the chance, so a chance of 0.25 passes only draws up to
		// 0.25.
		if( this.GetSuccessChance() < random.NextF( 1 ) )
		{
			return;
		}

		if( LootTree != null )
		{
			int itemCount = items.Count;

			LootTree.ExecuteLootRoll( random, items, sourceData );

			if( ForceBlueprints )
			{
				// Starts at the count taken before the roll, so only entries this subtree appended
				// are visited.
				for( int i=itemCount; i<items.Count; i++ )
				{
					var lootConfig = items[i];
					lootConfig.AsBlueprint = true;
				}
			}
		}
	}
}
