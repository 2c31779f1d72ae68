/*
 * Supplies an overlay sprite for item icons and whether it is enabled for a parent item.
 */
using UnityEngine;

public interface IItemIconOverlay
{
	bool IconOverlayIsEnabled(ItemObject parent);

	Sprite GetIconOverlayImage();
}
