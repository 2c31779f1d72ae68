/*
 * Client manager for the local player's emotes. Pressing EmoteMenu opens the browser window, or
 * ends the current emote if one is running. Releasing it closes the window, and a double press
 * replays the last emote. Choosing an emote sends its list index to the server. The server's
 * RPCStartEmote and RPCEndEmote then drive the inherited BeginEmote and ExitEmote coroutines, and
 * CurrentEmoteCoroutine tracks the running one so a newer one can stop it.
 */
using System;
using System.Collections.Generic;
using Rewired;
using uLink;
using UnityEngine;

public class EmoteManagerOwner : EmoteManagerCommon
{
    private List<InputBinding> _inputBindings;

    private EmoteConfiguration _lastEmote;

    protected override void Initialize()
    {
        // Three bindings cover press, release and double press of the same action. The list is
        // kept so OnDestroy can tear them down.
        _inputBindings = new List<InputBinding>
        {
            new InputBinding("EmoteMenu", OnEmoteMenuButton, InputActionEventType.ButtonJustPressed),
            new InputBinding("EmoteMenu", OnEmoteMenuButton, InputActionEventType.ButtonJustReleased),
            new InputBinding("EmoteMenu", OnEmoteMenuButtonDoublePressed, InputActionEventType.ButtonJustDoublePressed)
        };
        
        InputUtilites.SetupBindings(_inputBindings);
    }

    private void OnEmoteMenuButtonDoublePressed(InputActionEventData obj)
    {
        // Input is ignored while UI has focus or input is locked.
        if (Singleton<UIFocusManager>.Instance.UIFocused ||
            Singleton<UIFocusManager>.Instance.InputLocked)
        {
            return;
        }

        if (!CurrentlyEmoting)
        {
            try
            {
                // Before any emote is chosen _lastEmote is null. IndexOf then returns -1 unless
                // the list holds a null entry, and the server clamps -1 to 0. Exceptions are
                // logged rather than thrown.
                BeginEmoteOwner(_lastEmote);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private void OnEmoteMenuButton(InputActionEventData obj)
    {
        if (Singleton<UIFocusManager>.Instance.UIFocused ||
             Singleton<UIFocusManager>.Instance.InputLocked)
        {
            return;
        }
        
        try
        {
            EmoteBrowserWindow window = WindowManager.GetWindow<EmoteBrowserWindow>();
            
            if (obj.eventType == InputActionEventType.ButtonJustReleased && window.IsOpen)
            {
                window.Close();
            }
                
            if(obj.eventType == InputActionEventType.ButtonJustPressed)
            {
                // A press while emoting ends the emote instead of opening the menu. During the
                // exit, or inside a vehicle, nothing opens.
                if (CurrentlyEmoting)
                {
                    EndEmoteOwner();
                }
                else if (!CurrentlyExiting && CharacterMotor.InsideVehicle == null)
                {
                    window.Open();
                    window.OnEmoteButtonPressed.AddListener(BeginEmoteOwner);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public void BeginEmoteOwner(EmoteConfiguration emote)
    {
        if (!uLink.Network.isClient) return;

        // Only the index crosses the network, so the client and server Emotes lists must be in the
        // same order. An emote missing from the list sends -1.
        this.RPC("RPCStartEmote", uLink.RPCMode.Server, Emotes.Data.IndexOf(emote));
    }

    [uLink.RPC]
    public void RPCStartEmote(int index)
    {
        // Arrives when the server broadcasts a start to the other peers. The index is not
        // range-checked here.
        _lastEmote = Emotes.Data[index];
        CurrentEmote = Emotes.Data[index];

        if (CurrentEmoteCoroutine != null)
        {
            StopCoroutine(CurrentEmoteCoroutine);
        }
        
        CurrentEmoteCoroutine = StartCoroutine(BeginEmote(Emotes.Data[index]));
    }
    
    protected override void TickEmote()
    {
        // Once Timer passes EntryTime, a tip keyed "Emote" is posted every frame. It names the key
        // currently mapped to EmoteMenu as the cancel key.
        if (Timer > CurrentEmote.EntryTime)
        {
            var cancelString = LocalizationUtilities.TryTranslation("UI/Emotes/Cancel Emote");
            var cancelKey = LocalizationUtilities.TryTranslation($"UI/InputElements/{Singleton<OptionsManager>.Instance.ControlMappingQuery.GetMapping("EmoteMenu")}");
            
            Singleton<AlertPanelManager>.Instance.TipAlert("Emote", cancelString.SafeFormat(cancelKey));
        }
    }

    public void EndEmoteOwner()
    {
        if (!uLink.Network.isClient)
        {
            return;
        }

        // The server's RPCEndEmote takes no argument. It computes the exit time and sends it back
        // through RPCEndEmote(double).
        this.RPC("RPCEndEmote", uLink.RPCMode.Server);
    }

    [uLink.RPC]
    public void RPCEndEmote(double exitTime)
    {
        if (!uLink.Network.isClient)
        {
            return;
        }

        if (CurrentEmoteCoroutine != null)
        {
            StopCoroutine(CurrentEmoteCoroutine);
        }
        
        // The cancel tip is removed before the inactive check, so it goes even when the exit is
        // skipped.
        Singleton<AlertPanelManager>.Instance.RemoveAlert("Emote");
        
        // StartCoroutine cannot run on an inactive object, so the exit coroutine is not started
        // then.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        CurrentEmoteCoroutine = StartCoroutine(ExitEmote(exitTime));
    }

    private void OnDestroy()
    {
        //If game is not running we don't need to tear down anything
        if (!Singleton<GameManager>.HasInstance() || Singleton<GameManager>.Instance.CurrentPlayerInput == null)
        {
            return;
        }

        try
        {
            InputUtilites.TeardownBindings(_inputBindings);
            _inputBindings.Clear();
        }
        catch (Exception e)
        {
            Debug.LogError($"Error in {nameof(EmoteManagerOwner)}.{nameof(OnDestroy)}: \n{e.Message + e.StackTrace}");
        }
    }
}
