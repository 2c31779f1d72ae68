/*
 * Server device that sends a start visual RPC to other peers when the first user begins and an end
 * visual RPC once the last leaves, while still raising the base use events.
 */
using uLink;
using UnityEngine;

[SDKScript]
public class GenericDeviceUsableInterfaceServer : BaseUsableDevice, IUsable
{
    private bool _alreadyUsing;
    public bool HasOpenAnimation;

    public override void OnBeginUse(WorldItemInteractServer player)
    {
        if (!_alreadyUsing)
        {
            if (HasOpenAnimation)
            {
                RPC("StartUseClientVisual", RPCMode.Others);
            }

            _alreadyUsing = true;
        }

        if (OnBeginUseEvent != null)
        {
            OnBeginUseEvent(player);
        }
    }

    public override void OnEndUse(WorldItemInteractServer player)
    {
        // Callers remove the player from _currentlyUsing before this runs, so Count is the users
        // left: with two users the first leaving gives 1 and keeps it open, the second gives 0 and
        // closes it.
        if (_alreadyUsing && _currentlyUsing.Count == 0)
        {
            if (HasOpenAnimation)
            {
                RPC("EndUseClientVisual", RPCMode.Others);
            }

            _alreadyUsing = false;
        }

        if (OnEndUseEvent != null)
        {
            OnEndUseEvent(player);
        }
    }
}
