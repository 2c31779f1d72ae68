using UnityEngine;

// Token: 0x020004C9 RID: 1225
public interface IItemDragActionableTarget : IItemDragActionable
{
	// Token: 0x06001E59 RID: 7769
	bool CanAcceptItem(ItemObject item, ItemObject parent, out Sprite icon);

	// Token: 0x06001E5A RID: 7770
	void AcceptItem(ItemObject item, ItemObject parent);
}
