/*
 * Describes how an item slot looks: its prefab, background material and five sprite collections
 * for the background and the foreground states. GetSlotBorder chooses which sprite of a collection
 * to draw for one cell of a multi-cell slot, and how far to rotate it, from the slot size and the
 * cell offset. On headless builds each collection can destroy its sprites after proxy resolution.
 */
using UnityEngine;

[SDKScript(Full = true)]
[CreateAssetMenu(menuName="Assets/UI/Item Slot Builder")]
public class ItemSlotBuilder : ScriptableObject
{
	public GameObject Prefab;

	[System.Serializable]
	public struct SlotSpriteCollection : IPostProxyResolutionCallback
	{
		public Sprite Default;

		public Sprite SlotTop;

		public Sprite SlotTopLeftCorner;

		public Sprite SlotMiddleOneColumn;

		public Sprite SlotLeftOneRow;

		public Sprite DefaultEmpty;

        /// <summary>
        /// Only destroys when HeadlessBuild is true. Because this is a struct, the caller's copy is
        /// the one whose sprite references are used.
        /// </summary>
        public void OnPostProxyResolution()
        {
	        if (Singleton<GameManager>.Instance.HeadlessBuild == false)
            {
                return;
            }

            Default.TryDestroyImmediate();
	        SlotTop.TryDestroyImmediate();
	        SlotTopLeftCorner.TryDestroyImmediate();
	        SlotMiddleOneColumn.TryDestroyImmediate();
	        SlotLeftOneRow.TryDestroyImmediate();
	        DefaultEmpty.TryDestroyImmediate();
        }
	}

	/// <summary>
	/// Checks run in a fixed order: single cell, single row, single column, the four corners, then
	/// the edges. Interior cells of a slot two or more cells wide and tall return null with
	/// rotation 0.
	/// </summary>
	public static Sprite GetSlotBorder(SlotSpriteCollection itemSlotConfig, Coord size, Coord offset, bool hasItem, out int zRotation)
	{
		zRotation = 0;

		if (size == Coord.One)
		{
			// hasItem only matters for a 1x1 slot.
			return !hasItem ? itemSlotConfig.DefaultEmpty : itemSlotConfig.Default;
		}
		// Example for size 3x1: offset (0,0) gives SlotLeftOneRow at 0, (2,0) gives the same
		// sprite at 180, and (1,0) gives SlotMiddleOneColumn at 90.
		if (size.Y == 1)
		{
			if (offset.X == 0)
			{
				return itemSlotConfig.SlotLeftOneRow;
			}
			if (offset.X == size.X - 1)
			{
				zRotation = 180;
				return itemSlotConfig.SlotLeftOneRow;
			}
			zRotation = 90;
			return itemSlotConfig.SlotMiddleOneColumn;
		}
		if (size.X == 1)
		{
			if (offset.Y == 0)
			{
				zRotation = -90;
				return itemSlotConfig.SlotLeftOneRow;
			}
			if (offset.Y == size.Y - 1)
			{
				zRotation = 90;
				return itemSlotConfig.SlotLeftOneRow;
			}
			return itemSlotConfig.SlotMiddleOneColumn;
		}
		// Example for size 3x3: (0,0) gives the corner at 0, (0,2) at 90, (2,0) at -90, (2,2) at
		// 180, and (1,1) reaches the final null.
		if (offset == Coord.Zero)
		{
			return itemSlotConfig.SlotTopLeftCorner;
		}
		if (offset == new Coord(0, size.Y - 1))
		{
			zRotation = 90;
			return itemSlotConfig.SlotTopLeftCorner;
		}
		if (offset == new Coord(size.X - 1, 0))
		{
			zRotation = -90;
			return itemSlotConfig.SlotTopLeftCorner;
		}
		if (offset == new Coord(size.X - 1, size.Y - 1))
		{
			zRotation = 180;
			return itemSlotConfig.SlotTopLeftCorner;
		}
		if (offset.X == 0)
		{
			zRotation = 90;
			return itemSlotConfig.SlotTop;
		}
		if (offset.X == size.X - 1)
		{
			zRotation = -90;
			return itemSlotConfig.SlotTop;
		}
		if (offset.Y == 0)
		{
			return itemSlotConfig.SlotTop;
		}
		if (offset.Y == size.Y - 1)
		{
			zRotation = -180;
			return itemSlotConfig.SlotTop;
		}
		return null;
	}
	
	public Material SlotBackgroundMaterial;
	
	public SlotSpriteCollection Background;
	
	public SlotSpriteCollection Foreground;
	
	public SlotSpriteCollection LockedForeground;
	
	public SlotSpriteCollection TakeForeground;

	public SlotSpriteCollection PutForeground;
}
