using UnityEngine;

// Token: 0x020004D2 RID: 1234
public interface IItemSlotDragReceiver
{
	// Token: 0x06001E71 RID: 7793
	void OnItemDragEnded(ItemSlot producer, Coord dropOffset);
}
