/*
 * Base for modal windows tied to a world object. SetContext must be called before Open, because
 * OnOpen reads the Inventory from that context and registers the window with the focused player's
 * PlayerHudManager. OnClose unregisters the window and clears all three fields, so each opening
 * needs a fresh SetContext.
 */
using UnityEngine;

public abstract class ModalWindowBase<T> : SimpleWindow<T>, IInteractionWindow where T:ModalWindowBase<T>
{
    protected PlayerHudManager FocusedPlayer;
    protected Inventory TargetStorage;
    protected GameObject Context;

    public void SetContext(GameObject context)
    {
        Context = context;
    }

    [SDKIgnoreMethod]
    public virtual bool RequiresInventory()
    {
        return true;
    }

    protected override void OnOpen()
    {
        if (Context == null)
        {
            // Without a context nothing is registered and FocusedPlayer stays null, so OnClose
            // skips the unregister call.
            Debug.LogError("Context was null!", this);
            return;
        }
        TargetStorage = Context.GetComponent<Inventory>();

        FocusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerHudManager>();
        FocusedPlayer.InteractionWindowOpened(this, TargetStorage);
    }

    protected override void OnClose()
    {
        if (FocusedPlayer != null)
        {
            FocusedPlayer.InteractionWindowClosed(this);
        }
        TargetStorage = null;
        FocusedPlayer = null;
        Context = null;
    }

    void IInteractionWindow.Open()
    {
        Open();
    }

    void IInteractionWindow.Close()
    {
        Close();
    }
}
