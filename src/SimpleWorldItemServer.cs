/*
 * Server-side world item that resolves its item from the network view's initial data, marks it
 * equipped and reports that to the global item manager. It also sets its scale and applies any
 * initial rigidbody state. On network destroy it clears the equipped flag and drops the item.
 */
using uLink;
using UnityEngine;

public class SimpleWorldItemServer : WorldItemServer
{
    public bool Scale;

    public override void Initialise()
    {
    }

    protected override void OnNetInstantiate()
    {
        int initialData = networkView.InitialData;
        CurrentItemId = initialData;
        Item = GlobalItemManager.Instance.GetItemWithoutDummy(initialData, false);
        if (Item == null)
        {
            Debug.LogError("Invalid itemID " + initialData);
            // With an unknown ID the scale, rigidbody state and IsInitialised are all left
            // untouched.
            return;
        }
        Item.IsEquipped = true;
        GlobalItemManager.Instance.ItemEquipped(Item, networkView);
        if (Scale)
        {
            float worldItemScaleMultiplier = GetWorldItemScaleMultiplier(Item);
            transform.localScale = Vector3.one * worldItemScaleMultiplier;
        }
        else
        {
            transform.localScale = Vector3.one;
        }
        if (InitialRigidbodyState.HasValue)
        {
            Movement.SetState(InitialRigidbodyState.Value);
        }
        IsInitialised = true;
    }

    protected override void OnPostSetup(){}

    public override void OnNetDestroy()
    {
        if (Item != null)
        {
            Item.IsEquipped = false;
        }
        Item = null;
    }
}
