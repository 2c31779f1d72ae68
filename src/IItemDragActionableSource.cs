using UnityEngine;

// Token: 0x020004C7 RID: 1223
public interface IItemDragActionableSource : IItemDragActionable
{
	// Token: 0x06001E56 RID: 7766
	bool CanApplyToItem(ItemObject target, ItemObject parent, out Sprite icon);

	// Token: 0x06001E57 RID: 7767
	void ApplyToItem(ItemObject target, ItemObject parent);
}
