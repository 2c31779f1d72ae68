/*
 * Keeps one icon per active binary effect in a bar docked to the right edge of the screen.
 * AddEffect looks up the effect's definition in _mapping and refreshes the icon it finds there.
 * Otherwise it takes an icon from the _cachedDisplayItems pool or instantiates the prefab.
 * RemoveEffect and Clear deactivate icons and return them to the pool. Clear runs on every game
 * state change and on destroy, so the bar is emptied whenever the state changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class BinaryEffectBar : Singleton<BinaryEffectBar>
{
    public GameObject BinaryEffectDisplayPrefab;
    private Queue<BinaryEffectDisplayItem> _cachedDisplayItems;
    private Dictionary<EntityBinaryEffect, BinaryEffectDisplayItem> _mapping;

    public override void Awake()
    {
        base.Awake();
        _cachedDisplayItems = new Queue<BinaryEffectDisplayItem>();
        _mapping = new Dictionary<EntityBinaryEffect, BinaryEffectDisplayItem>();
        var gm = Singleton<GameManager>.Instance;
        gm.OnGameStateChange += OnGameStateChange;
        var trans = GetComponent<RectTransform>();
        // Anchors span the full height of the right edge, with a fixed width of 68 units.
        trans.anchorMin = new Vector2(1f, 0f);
        trans.anchorMax = new Vector2(1f, 1f);
        trans.anchoredPosition = new Vector2(0f, 0f);
        trans.sizeDelta = new Vector2(68f, 0f);
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        Clear();
    }

    public void Initialise(GameObject player)
    {
    }

    public void AddEffect(BinaryEffectInstance effect)
    {
        var def = effect.EffectDefinition;
        BinaryEffectDisplayItem displayItem;
        // Effects are keyed by definition, so a second instance of the same definition reuses the
        // icon and replaces its data instead of adding another.
        if (_mapping.TryGetValue(def, out displayItem))
        {
            displayItem.SetData(effect);
            return;
        }

        if (_cachedDisplayItems.Count > 0)
        {
            displayItem = _cachedDisplayItems.Dequeue();
        }
        else
        {
            GameObject displayItemGo = Instantiate(BinaryEffectDisplayPrefab);
            displayItemGo.transform.SetParent(transform);
            displayItem = displayItemGo.GetComponent<BinaryEffectDisplayItem>();
        }

        displayItem.gameObject.SetActive(true);
        _mapping[def] = displayItem;
        displayItem.SetData(effect);
    }
    
    public void RemoveEffect(EntityBinaryEffect removedItem)
    {
        // Removing an unknown definition only logs and leaves the pool untouched.
        if (!_mapping.ContainsKey(removedItem))
        {
            Debug.Log("Tried to remove binary effect but it wasn't there: " + removedItem);
            return;
        }

        var item = _mapping[removedItem];
        _mapping.Remove(removedItem);
        _cachedDisplayItems.Enqueue(item);
        // The icon is deactivated before Clear, so its OnDisable closes any open tooltip while the
        // item still holds its effect.
        item.gameObject.SetActive(false);
        item.Clear();
    }

    public void Clear()
    {
        foreach (var kvp in _mapping)
        {
            _cachedDisplayItems.Enqueue(kvp.Value);
            kvp.Value.gameObject.SetActive(false);
            kvp.Value.Clear();
        }
        // The dictionary is emptied after the loop because removing entries during the foreach
        // would throw.
        _mapping.Clear();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Clear();
    }
}
