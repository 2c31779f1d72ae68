/*
 * Maps each item to a pooled serialization queue. GetForItem takes a queue from the pool and
 * resets it on first request. RemoveItem resets a queue and returns it to the pool. Clear returns
 * all queues to the pool without resetting them.
 */
using System.Collections.Generic;

/// <summary>
/// A holder for sessions and their items.
/// </summary>
public class SessionItemSerializationData
{
	public Dictionary<ItemObject, ItemSerializationQueue> Data = new Dictionary<ItemObject, ItemSerializationQueue>();

	public void Clear()
	{
		foreach( var pair in Data )
		{
			Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit( pair.Value );
		}

		Data.Clear();
	}

	public ItemSerializationQueue GetForItem( ItemObject item )
	{
		ItemSerializationQueue result;
		if( !Data.TryGetValue( item, out result ) )
		{
			result = Singleton<ClassInstancePool>.Instance.GetNewInstance<ItemSerializationQueue>();
			result.Reset();
			Data[item] = result;
		}

		return result;
	}

	public void RemoveItem( ItemObject item )
	{
		ItemSerializationQueue result;
		if( !Data.TryGetValue( item, out result ) )
		{
			return;
		}

		Data.Remove( item );
		result.Reset();
		Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit( result );
	}

	internal bool IsEmpty()
	{
		return Data.Count == 0;
	}
}
