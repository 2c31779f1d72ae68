/*
 * Client device that shows an interaction window while in use: Start swaps the assigned prefab for
 * the instance WindowManager resolves and finds its IInteractionWindow, the use hooks open and
 * close it, and _isUsing records whether it is open so destruction can close it.
 */
using System;
using UnityEngine;

[SDKScript]
public class GenericDeviceUsableInterfaceClient : BaseUsableDeviceClient
{
    public GameObject InteractionWindow;
    private IInteractionWindow _window;
    private bool _isUsing;

    public void Start()
    {
        if (!InteractionWindow)
        {
            return;
        }

        InteractionWindow = WindowManager.ResolveWindowFromPrefab(InteractionWindow);
        _window = InteractionWindow.GetComponentByInterface<IInteractionWindow>();
        if (_window == null)
        {
            Debug.LogError(string.Format("InteractionWindow not found for object {0} - looking at {1}", this, InteractionWindow), this);
        }
    }

    public override void OnNetInstantiate()
    {
        _isUsing = false;
    }

    public override void OnStartUse()
    {
        _window.SetContext(gameObject);
        _window.Open();
        _isUsing = true;
    }

    public override void OnEndUse()
    {
        _window.Close();
        _isUsing = false;
    }

    public override bool HasInterface()
    {
        return true;
    }

    public override void OnNetDestroy()
    {
        base.OnNetDestroy();
        // Base runs first to break touch; closing is then skipped during process shutdown, on the
        // server, or without a window, and done only if the window is open.
        if (Environment.HasShutdownStarted || uLink.Network.isServer || _window == null)
        {
            return;
        }

        if (_isUsing)
        {
            _window.Close();
        }
    }
}
