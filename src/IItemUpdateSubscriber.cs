/// <summary>
/// Subscriber told when an item is updated or destroyed.
/// </summary>
public interface IItemUpdateSubscriber
{
	void ItemUpdated(ItemObject item);

	void ItemDestroyed(ItemObject item);
}
