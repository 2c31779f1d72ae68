/*
 * Dragged item action that checks, with an icon, whether it applies to a target item, and applies
 * it.
 */
using UnityEngine;

public interface IItemDragActionableSource : IItemDragActionable
{
	bool CanApplyToItem(ItemObject target, ItemObject parent, out Sprite icon);

	void ApplyToItem(ItemObject target, ItemObject parent);
}
