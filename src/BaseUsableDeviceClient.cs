/*
 * Client side of a usable device: it sends use start and end to the server as RPCs, runs its own
 * hooks right away, and applies display data the server pushes as buffered RPCs. Subclasses react
 * to use by filling the empty virtual hooks.
 */
using System;
using uLink;
using UnityEngine;

[SDKScript]
public class BaseUsableDeviceClient : HurtMonoBehavior, IUsableClient
{
    public Sprite Icon;
    [LocalizationKey] public string NameKey;
    public Action OnStartTouch;
    public Action OnEndTouch;

    public InteractionDisplayData DisplayData;
    protected WorldItemInteractClient _localUser;
    public bool IsHoldToUse;

    public BaseUsableDeviceClient()
    {
        DisplayData = new InteractionDisplayData();
    }

    public Sprite GetIcon()
    {
        return Icon;
    }

    public virtual void OnNetInstantiate()
    {
        _localUser = null;
    }

    public virtual void OnNetDestroy()
    {
        // With no focused player or interact client there is nothing to notify; otherwise that
        // client breaks touch with this device.
        if (Singleton<GameManager>.Instance.FocusedPlayerReferenceCache == null || Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.InteractClient == null)
        {
            return;
        }

        Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.InteractClient.BreakTouch(this);
    }

    public InteractionDisplayData GetDisplayData()
    {
        return DisplayData;
    }

    public virtual void StartTouchClient()
    {
        // A disabled device ignores touch start; EndTouchClient has no such check, so end handlers
        // still run.
        if(!enabled)
            return;
        
        if (OnStartTouch != null)
        {
            OnStartTouch();
        }
    }

    public virtual void EndTouchClient()
    {
        if (OnEndTouch != null)
        {
            OnEndTouch();
        }
    }

    public void StartUse(WorldItemInteractClient usedBy, bool runServerBlastCast)
    {
        if(!enabled)
            return;
        
        RPC("StartUse", RPCMode.Server, runServerBlastCast);
        // OnStartUse runs right after the request is sent, without waiting for the server to
        // accept it.
        _localUser = usedBy;

        OnStartUse();
    }

    public void EndUse(WorldItemInteractClient usedBy)
    {
        RPC("EndUse", RPCMode.Server);
        OnEndUse();
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public virtual bool HoldToUse()
    {
        return IsHoldToUse;
    }

    /// <summary>
    /// Ends touch through the user recorded by the last StartUse; does nothing if none was recorded
    /// since instantiation.
    /// </summary>
    public virtual void ClientCloseInteraction()
    {
        if (_localUser != null)
        {
            _localUser.EndTouch();
        }
    }

    public virtual bool IsActive()
    {
        return gameObject.activeInHierarchy;
    }

    public virtual bool HasInterface()
    {
        return false;
    }

    public int GetViewId()
    {
        return networkView.ViewID.Id;
    }

    /// <summary>
    /// Names and flags match the server's SyncDisplayData: SyncDD reads the light form, SyncDF the
    /// full one.
    /// </summary>
    [RPC]
    public void SyncDD(BitStream stream)
    {
        DisplayData.ReadInteractionData(stream, true);
    }

    [RPC]
    public void SyncDF(BitStream stream)
    {
        DisplayData.ReadInteractionData(stream, false);
    }

    public virtual void OnUseDenied()
    {
    }

    public virtual void OnStartUse()
    {
    }

    public virtual void OnEndUse()
    {
    }

    public string GetNameKey()
    {
        return NameKey;
    }

        [ContextMenu("Dump enabled")]
        public void DumpEnabled()
        {
            Debug.LogFormat("enabled: {0}", enabled);
        }
}
