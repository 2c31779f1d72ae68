/*
 * Interaction window that shows a target's Inventory through a child UIStorage, starting at
 * StartAtSlot, and unbinds it when the interaction ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoteStorage : InteractionWindowBase<RemoteStorage>
{
    private UIStorage _storage;

    public int StartAtSlot;

    public LayoutElement LocalLayoutElement;
    public VerticalLayoutGroup LocalLayoutGroup;

    protected override void InitialiseInternal()
    {
        _storage = GetComponentInChildren<UIStorage>();
    }

    protected override void OnInteractionEnded()
    {
        _storage.Clear();
    }

    public override void OnTargetSet(GameObject target)
    {
        _storage.SetStorage(target.GetComponent<Inventory>(), StartAtSlot);
        _storage.Invalidated();
    }

    private void LateUpdate()
    {
        // Runs after Update, so the layout element's minimum height tracks the group's current
        // preferred height each frame.
        LocalLayoutElement.minHeight = LocalLayoutGroup.preferredHeight;
    }
}
