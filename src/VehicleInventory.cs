using uLink;
using UnityEngine;

/// <summary>
/// Logic required to prevent Vehicles being Destroyed when their Inventory is Full.
/// </summary>
public class VehicleInventory : Inventory
{
	public void OnFinalVehicleDestroy()
	{
		// Only the server spawns the dropped items.
		if( !uLink.Network.isServer )
		{
			return;
		}

		Vector3 position = transform.position;

		bool requiresInvalidate = false;
		for( int i = 0; i < Capacity; i++ )
		{
			ItemObject item = GetSlot( i );
			if( item == null || !this.WillDrop( i ) )
			{
				continue;
			}

			// The item is removed first, then spawned at the vehicle position, so it is never both
			// held and in the world.
			RemoveItem( i, true );
			GlobalItemManager.SpawnWorldItemNice( item, position, false );
			requiresInvalidate = true;
		}

		if( requiresInvalidate )
		{
			// Invalidates once after the loop, and only when something dropped.
			Invalidate( false );
		}
	}
}
