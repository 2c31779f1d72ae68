/*
 * Builds an item tooltip from a set of child panels, stepping its own enumerator once per frame
 * from Update instead of running a Unity coroutine. SetItem starts a fresh enumerator, which waits
 * for the item to deserialize and for the delay, hides the old panels, subscribes to item updates
 * and fills the panels. ItemUpdated refills the panels when the item changes, and SlowUpdate keeps
 * asking for fresh data. Hide and ItemDestroyed clear everything and drop the subscription held in
 * _currentItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public class ItemTooltipDrawer : SlowUpdater, IItemUpdateSubscriber
{
    public ExplicitItemSprite ItemSprite;
    /// <summary>
    /// Panel types wanted by the current item; a set, so a type named by both the data provider and
    /// a component is handled once.
    /// </summary>
    private HashSet<EToolTipPanel> _currentPanels = new HashSet<EToolTipPanel>();
    private List<ItemComponentBase> _componentCache = new List<ItemComponentBase>();

    private TooltipPanelBase[] _allPanels;
    private Dictionary<EToolTipPanel, TooltipPanelBase> _panelLookup;
    private bool _isInitialised;

    private IEnumerator _tooltipEnumerator;
    private CanvasGroup _canvasGroup;
    private ItemObject _currentItem;

	private IItemComponentObject _currentFocus;
	private IItemComponentObject _currentCompareItem;
	
    public Action OnLoadComplete;
    
    /// <summary>
    /// Advances the running tooltip enumerator by one step per frame and drops it once it finishes.
    /// </summary>
    public void Update()
    {
        if (_tooltipEnumerator == null)
            return;

        if (!_tooltipEnumerator.MoveNext())
        {
            _tooltipEnumerator = null;
        }
    }

    public void SetItem(float delay, IItemComponentObject item, IItemComponentObject toCompare, bool showIcon = false)
    {
        // The same focus object twice in a row is ignored, so repeated hover calls don't restart
        // the delay.
        if (_currentFocus == item)
            return;

        _currentFocus = item;

		if ( item is ItemObject )
		{
			Singleton<GlobalItemManager>.Instance.RequestFullUpdate( ( item as ItemObject ).ItemId );
		}

		// Assigning replaces any enumerator still running, which then simply stops being stepped.
		_tooltipEnumerator = ShowTooltipAsync(item, toCompare, delay);
        
        if( ItemSprite )
        {
            ItemSprite.transform.parent.gameObject.SetActive(showIcon);
            if( showIcon )
                ItemSprite.SetItem(item);
        }
    }

    private void Initialise()
    {
        if (_isInitialised)
            return;
        _isInitialised = true;

        _allPanels = GetComponentsInChildren<TooltipPanelBase>();

        _canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();

        // Maps each panel type to the child panel drawing it; each child must report a distinct
        // type, since Dictionary.Add throws on a repeated key.
        _panelLookup = new Dictionary<EToolTipPanel, TooltipPanelBase>(_allPanels.Length, new EToolTipPanelComparer());

        for (int i = 0; i < _allPanels.Length; i++)
        {
            _panelLookup.Add(_allPanels[i].GetPanelType(), _allPanels[i]);
        }
    }

    private IEnumerator ShowTooltipAsync(IItemComponentObject instance, IItemComponentObject toCompare, float delay)
    {
        Initialise();
        _canvasGroup.alpha = 0f;

        if (instance == null)
        {
            Debug.LogWarning( "Attempted to show tooltip for null item?");
            yield break;
        }

        //Hack: Are we a possibly stub item
        if (instance is ItemObject && !((ItemObject)instance).IsDeserialized())
        {
            while (!((ItemObject)instance).IsDeserialized())
                yield return null;
        }

        ItemComponentDataProvider dataProvider = instance.GetDataProvider();

        //Fail if we don't have a provider
        if (dataProvider == null)
        {
            Debug.LogWarning( "Failed to get DataProvider for item " + instance);
            yield break;
        }

        // The delay counts from the step after deserialization and the provider check. With delay
        // 0.5 and Time.time 10 at that point, the panels appear on the first frame where Time.time
        // reaches 10.5.
        float showTime = Time.time + delay;

        //Wait on time
        while (Time.time < showTime)
        {
            yield return null;
        }

        // Clears the old panels and subscription; this also nulls the enumerator field, so the
        // running enumerator is put back afterwards for Update to keep stepping it.
        IEnumerator running = _tooltipEnumerator;
        Hide();
        _tooltipEnumerator = running;
        
        //Subscribe to the item so we can get updates on its details if necessary
        if (instance is ItemObject)
        {
            Singleton<GlobalItemManager>.Instance.SubscribeToItem(this, ((ItemObject)instance));
            _currentItem = (ItemObject) instance;
        }

        _currentCompareItem = toCompare;

        //Do the actual building/generation of the panels
        UpdateTooltipPanel(instance, toCompare);

        //Hack? Hack: wait a frame to allow the other panels to initialise
        yield return null;

        if( OnLoadComplete != null )
            OnLoadComplete();
    }

    private void UpdateTooltipPanel(IItemComponentObject instance, IItemComponentObject toCompare)
    {
        // Root panel types come from the original item's provider, before any blueprint is swapped
        // for its nested item.
        _currentPanels.Clear();

        //Add panels from the root item
        ItemComponentDataProvider root = instance.GetDataProvider();
        foreach (EToolTipPanel panel in root.TooltipPanels)
            _currentPanels.Add(panel);

        //Handle the blueprint case, unpack to a sub-item
        IItemComponentObject override_blueprint = null;
        if (instance.IsBlueprint())
        {
            //Load the internal item data and merge panels and data together.
            ItemComponentItemStorage storage = instance.GetComponent<ItemComponentItemStorage>(false);
            // A blueprint keeps the item it describes in nested slot 0. That inner item supplies
            // the component panels, while the blueprint itself is kept for panels that target it.
            ItemObject innerItem = storage.NestedItems[0];
            if (innerItem != null)
            {
                _currentPanels.Add(EToolTipPanel.Blueprint);
                override_blueprint = instance;
                instance = innerItem;
            }
            else
            {
                Debug.LogError( "Blueprint item didn't have a nested item somehow?");
            }
        }

        //Add components panels
        _componentCache.Clear();
        instance.GetComponents<ItemComponentBase>(_componentCache);
        for (int i = 0; i < _componentCache.Count; i++)
            if (_componentCache[i].GetTooltipPanel().HasValue)
                _currentPanels.Add(_componentCache[i].GetTooltipPanel().Value);

        //Begin the merge/panel default data setup
        foreach (EToolTipPanel currentPanel in _currentPanels)
        {
            TooltipPanelBase targetPanel = null;
            _panelLookup.TryGetValue(currentPanel, out targetPanel);

            if (targetPanel != null)
            {
                // Panels that accept blueprint items get the blueprint when there is one, and the
                // others get the inner or plain item. The result of SetData decides whether the
                // panel stays visible. Types with no matching child panel are skipped.
                targetPanel.gameObject.SetActive(targetPanel.SetData(targetPanel.CanTargetBlueprintItem() ? override_blueprint ?? instance : instance, toCompare));
            }
        }
        
        _canvasGroup.alpha = 1f;
    }

    public void Hide()
    {
        // Initialise runs here too, since Hide can be called before any tooltip was shown and it
        // needs the panels and the canvas group.
        Initialise();
        
        _canvasGroup.alpha = 0f;
        _tooltipEnumerator = null;
        for (int i = 0; i < _allPanels.Length; i++)
        {
            _allPanels[i].Hide();
        }
        if (_currentItem != null)
        {
            Singleton<GlobalItemManager>.Instance.UnSubscribeToItem(this, _currentItem);
            _currentItem = null;
        }
		
		_currentFocus = null;
		_currentCompareItem = null;
    }

    /// <summary>
    /// While an item is subscribed, each slow tick requests a full update for it, which comes back
    /// through ItemUpdated; the returned 2 goes back to the SlowUpdater base.
    /// </summary>
    public override float SlowUpdate(float tickSizes)
    {
        if (_currentItem != null)
        {
            Singleton<GlobalItemManager>.Instance.RequestFullUpdate(_currentItem.ItemId);
        }
        return 2f;
    }

    public void ItemUpdated(ItemObject item)
    {
        if (_currentItem != item)
            Debug.LogWarning( "Mismatch item subscription in tooltip");

        // A mismatch is only logged; the panels are still rebuilt from the item passed in, using
        // the stored compare item.
        UpdateTooltipPanel(item, _currentCompareItem);
    }

    public void ItemDestroyed(ItemObject item)
    {
        Hide();
    }
}
