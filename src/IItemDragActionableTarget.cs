/*
 * Item that checks, with an icon, whether it accepts a dragged item, and accepts it.
 */
using UnityEngine;

public interface IItemDragActionableTarget : IItemDragActionable
{
	bool CanAcceptItem(ItemObject item, ItemObject parent, out Sprite icon);

	void AcceptItem(ItemObject item, ItemObject parent);
}
