/*
 * Every five seconds while Enabled, randomizes the custom colors of each inventory item that has a
 * custom colors component, skipping empty slots. One WaitForSeconds is reused for every wait.
 * While disabled, it checks again each frame.
 */
using System.Collections;
using UnityEngine;

public class InventoryLoadTester : HurtMonoBehavior
{
	public bool Enabled = true;

	private Inventory _inventory;

	public void Start()
	{
		_inventory = GetComponent<Inventory>();
		StartCoroutine( Load() );
	}

	private IEnumerator Load()
	{
		WaitForSeconds waiter = new WaitForSeconds( 5 );

		while( true )
		{
			if( !Enabled )
			{
				yield return null;
			}
			else
			{
				yield return waiter;
				for( int i = 0; i < _inventory.Capacity; i++ )
				{
					ItemObject item = _inventory.GetSlot( i );

					if( item == null )
					{
						continue;
					}

					ItemComponentCustomColors color = item.GetComponent<ItemComponentCustomColors>( false );

					if( color == null )
					{
						continue;
					}

					color.RandomizeColors( item );
				}
			}
		}
	}
}
