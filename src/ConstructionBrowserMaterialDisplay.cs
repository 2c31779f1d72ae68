/*
 * Shows a construction piece's resource item and count in a child DisplaySlot and shows or hides
 * the whole panel through the parent object; a stack size of zero hides it.
 */
using UnityEngine;

public class ConstructionBrowserMaterialDisplay : HurtMonoBehavior
{
    private DisplaySlot _displaySlot;
    private GameObject _parent;

    public void Awake()
    {
        _parent = transform.parent.gameObject;
    }

    public void SetData(ItemGeneratorStaticAsset item, int stackSize)
    {
        // Finds the slot lazily on the first SetData call and keeps it.
        if (_displaySlot == null)
        {
            _displaySlot = GetComponentInChildren<DisplaySlot>();
        }

        if (_displaySlot == null)
        {
            Debug.LogError("DisplaySlot null!");
            return;
        }

        _displaySlot.SetGenerator(item, stackSize);
        _parent.SetActive(stackSize != 0);
    }

    public void Hide()
    {
        _parent.SetActive(false);
    }
}
