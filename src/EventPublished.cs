/// <summary>
/// Callback for a published entity event; the source data argument is optional and defaults to
/// null.
/// </summary>
public delegate void EventPublished( EntityEventData eventData, EntityEffectSourceData sourceData = null );
