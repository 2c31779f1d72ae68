/*
 * Lists the local player's emotes as buttons while the EmoteMenu button is held, and forwards
 * presses through OnEmoteButtonPressed. Each open rebuilds the list from the player's
 * EmoteManagerOwner, reusing button instances by index. Each close removes every listener from
 * OnEmoteButtonPressed, so listeners have to be added again for each opening.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmoteBrowserWindow : SimpleWindow<EmoteBrowserWindow>
{
    public GameObject ButtonPrefab;
    public Transform Container;
    public EmoteEvent OnEmoteButtonPressed;

    private List<EmoteButton> _buttons;
    private EmoteManagerOwner _emoteManagerOwner;
    
    protected override void InitialiseInternal()
    {
        OnEmoteButtonPressed = new EmoteEvent();
        _buttons = new List<EmoteButton>();
    }

    protected override void OnClose()
    {
        OnEmoteButtonPressed.RemoveAllListeners();
    }

    public override void Think()
    {
        // Releasing the button closes the window.
        if(!Singleton<GameManager>.Instance.CurrentPlayerInput.GetButton("EmoteMenu"))
        {
            Close();
        }
    }

    protected override void OnOpen()
    {
        _emoteManagerOwner = GameManagerUtilities.PlayerComponent<EmoteManagerOwner>();
        Rebuild();
    }

    private void Rebuild()
    {
        List<EmoteConfiguration> emotes = _emoteManagerOwner.Emotes.Data;

        for (int i = 0; i < emotes.Count; i++)
        {
            GameObject buttonGO;
            EmoteButton button;
            // Buttons are created only while the list is shorter than the emote count; existing
            // ones are reinitialised in place.
            if (_buttons.Count <= i)
            {
                buttonGO = Instantiate(ButtonPrefab);
                buttonGO.transform.SetParent(Container);
                button = buttonGO.GetComponent<EmoteButton>();
                _buttons.Add(button);
            }

            button = _buttons[i];
            var currentEmote = emotes[i];

            button.Initialize(currentEmote);
            // Clearing first stops reused buttons from firing listeners left over from a previous
            // open.
            button.OnPressed.RemoveAllListeners();
            // currentEmote is declared inside the loop, so each lambda captures its own emote.
            button.OnPressed.AddListener(() => OnEmoteButtonPressed.Invoke(currentEmote));
        }
    }

    public void OnDestroy()
    {
        // This guards the case where the event was never created.
        if(OnEmoteButtonPressed != null)
        {
            OnEmoteButtonPressed.RemoveAllListeners();
        }
    }
}
