/*
 * Receives the end of an item drag from a slot, with the drop offset as a Coord.
 */
using UnityEngine;

public interface IItemSlotDragReceiver
{
	void OnItemDragEnded(ItemSlot producer, Coord dropOffset);
}
