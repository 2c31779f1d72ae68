/*
 * Equip-event handler that calls Use on every IItemComponentUseable component of the session's
 * root item. It reuses one list across calls instead of allocating a new one each time.
 */
using System.Collections.Generic;

[SDKScript]
public class ItemOnUseEventHandler : EquipEventHandlerBase
{
	private List<IItemComponentUseable> _componentCache = new List<IItemComponentUseable>();

	public override void HandleEvent(EquipEventData data)
	{
		// The list is cleared first so that components from the previous call are not used again.
		_componentCache.Clear();
		data.Session.RootItem.GetComponentsByInterface<IItemComponentUseable>(_componentCache);
		for (int i = 0; i < _componentCache.Count; i++)
		{
			_componentCache[i].Use(data);
		}
	}
}
