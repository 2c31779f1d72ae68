// Token: 0x020004D4 RID: 1236
public interface IItemUpdateSubscriber
{
	// Token: 0x06001E74 RID: 7796
	void ItemUpdated(ItemObject item);

	// Token: 0x06001E75 RID: 7797
	void ItemDestroyed(ItemObject item);
}
