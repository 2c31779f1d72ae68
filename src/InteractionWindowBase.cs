/*
 * Base for windows opened by interacting with an object. SetContext must be called before Open;
 * OnOpen then reads the object's IUsableClient and Inventory, informs the focused player's
 * PlayerHudManager and passes the object to OnTargetSet. Closing runs OnInteractionEnded, notifies
 * the HUD and the usable object, and clears all references.
 */
using UnityEngine;

public abstract class InteractionWindowBase<T> : SimpleWindow<T>, IInteractionWindow where T : InteractionWindowBase<T>
{
    public IUsableClient UsableObject;
    protected PlayerHudManager FocusedPlayer;
    protected Inventory TargetStorage;
    protected GameObject Context;

    protected abstract void OnInteractionEnded();

    [SDKIgnoreMethodAttribute]
    public abstract void OnTargetSet(GameObject target);

    public void SetContext(GameObject context)
    {
        Context = context;
    }

    [SDKIgnoreMethodAttribute]
    public virtual bool RequiresInventory()
    {
        return true;
    }

    protected override void OnOpen()
    {
        // Without a context, no references are read and OnTargetSet is not called.
        if (Context == null)
        {
            Debug.LogError("Context was null!", this);
            return;
        }

        UsableObject = Context.GetComponent<IUsableClient>();
        TargetStorage = Context.GetComponent<Inventory>();
        FocusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerHudManager>();
        FocusedPlayer.InteractionWindowOpened(this, TargetStorage);
        OnTargetSet(Context);
    }

    protected override void OnClose()
    {
        OnInteractionEnded();

        if (FocusedPlayer != null)
        {
            FocusedPlayer.InteractionWindowClosed(this);
        }

        if (UsableObject != null)
        {
            UsableObject.ClientCloseInteraction();
        }

        TargetStorage = null;
        UsableObject = null;
        FocusedPlayer = null;
        Context = null;
    }

    /// <summary>
    /// These explicit interface members let callers that hold only an IInteractionWindow reach the
    /// SimpleWindow Open and Close.
    /// </summary>
    void IInteractionWindow.Open()
    {
        Open();
    }

    void IInteractionWindow.Close()
    {
        Close();
    }
}
