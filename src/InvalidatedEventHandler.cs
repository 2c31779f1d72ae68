/// <summary>
/// Handler called with an Inventory sender.
/// </summary>
public delegate void InvalidatedEventHandler(Inventory sender);
