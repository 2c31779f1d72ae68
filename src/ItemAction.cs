/// <summary>
/// Action taking one ItemObject.
/// </summary>
public delegate void ItemAction(ItemObject item);
