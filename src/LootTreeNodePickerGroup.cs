using System.Collections.Generic;

public class LootTreeNodePickerGroup : LootTreeNodeBase
{
	public LootTreeNodePicker Picker = new LootTreeNodePicker();

	public override void ExecuteLootRoll( HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData )
	{
		if( Picker == null )
		{
			return;
		}

		// Picks one child by source level; a null pick (empty slot) rolls nothing.
		LootTreeNodeBase child = Picker.Pick( sourceData.Level, random );

		if( child != null )
		{
			child.ExecuteLootRoll( random, items, sourceData );
		}
	}
}
