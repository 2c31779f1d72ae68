/*
 * Turns its GameObject into a slot of type T. On first use it takes a pooled copy of the slot
 * prefab, moves the prefab's children onto itself, adds the T component and hands it the shared
 * settings. Subclasses supply the default prefab and copy their own settings in Copy. The slot's
 * Invalidated event is forwarded to OnInvalidated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[SDKScript( Flatten = true, InheritDepth = 1)]
public abstract class SlotProxy<T> : MonoBehaviour where T : BaseSlot
{
    public UnityEvent OnInvalidated;
    public ItemSlotStackCount.StackCountProperties StackProperties;
    public ItemSlotBuilder SlotBuilderOverride;
    public bool DisableTooltips;

    private T __slot;

    /// <summary>
    /// Reading Slot creates the slot on demand, so it can be used before OnEnable runs.
    /// </summary>
    public T Slot
    {
        get
        {
            Initialise();
            return __slot;
        }
    }

    protected HurtUIBuilder GetUIBuilder()
    {
        // An enclosing window's builder is preferred; without one, the global builder is used.
        ISimpleWindow window = transform.GetComponentByInterfaceInAncestors<ISimpleWindow>();
        if (window != null)
        {
            return window.GetUIBuilder();
        }
        return Singleton<RuntimeAssetManager>.Instance.RefList.UIBuilder;
    }

    public void OnEnable()
    {
        Initialise();
    }

    public void Initialise()
    {
        if (__slot)
            return;

        GameObject prefab = null;
        if (SlotBuilderOverride != null && SlotBuilderOverride.Prefab != null)
        {
            prefab = SlotBuilderOverride.Prefab;
        }
        else
        {
            prefab = GetDefaultPrefab();
        }

        if (prefab == null)
        {
            Debug.LogError("Failed to find slot proxy prefab! " + name, this);
            // Leaves the slot unset, so the next Slot read or OnEnable tries again.
            return;
        }

        GameObject itemSlotPrefab = Singleton<GameObjectPool>.Instance.GetPooledObject(prefab);
        itemSlotPrefab.transform.SetParent(transform.parent);

        __slot = gameObject.AddComponent<T>();
        Copy(__slot);

        __slot.StackProperties = StackProperties;
        __slot.SlotBuilderOverride = SlotBuilderOverride;
        __slot.DisableTooltips = DisableTooltips;

        var children = new List<Transform>();
        // Children are collected first because reparenting while enumerating the transform would
        // change the collection being walked.
        foreach (Transform child in itemSlotPrefab.transform)
        {
            children.Add(child);
        }

        for (int i = 0; i < children.Count; i++)
        {
            var child = children[i] as RectTransform;
            var max = child.anchorMax;
            var min = child.anchorMin;
            var delta = child.sizeDelta;
            // Anchors and size delta are put back after reparenting, so each child keeps the
            // prefab's layout on this object.
            child.SetParent(transform, false);
            child.anchorMax = max;
            child.anchorMin = min;
            child.sizeDelta = delta;
        }

        __slot.Invalidated += SlotInvalidated;

        if( !DisableTooltips )
        {
            UnityEngine.UI.Image img = __slot.GetComponent<UnityEngine.UI.Image>();
            if (img != null)
                img.raycastTarget = true;
            else
                __slot.ItemSprite.GetComponent<HurtRawImage>().raycastTarget = true;
            
        }

        // Only the emptied shell of the pooled copy is left, and it is destroyed.
        Destroy(itemSlotPrefab);

        __slot.Refresh(true);
    }

    void SlotInvalidated()
    {
        OnInvalidated.SafeInvoke();
    }

    protected abstract GameObject GetDefaultPrefab();

    protected abstract void Copy(T slot);
}
