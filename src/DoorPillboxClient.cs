/*
 * Client side of the door: the server's DOP RPC replays a state change locally by setting IsOpen
 * at once, starting the move, flipping the Open/Close interaction verb and playing the matching
 * sound config.
 */
using UnityEngine;
using uLink;

public class DoorPillboxClient : DoorPillbox
{
    public AudioClip OpenSound;
    public AudioClip CloseSound;

    public ImpulseSoundConfig OpenSoundConfig;
    public ImpulseSoundConfig CloseSoundConfig;
    private BaseUsableDeviceClient _usable;

    void Awake()
    {
        _usable = GetComponent<BaseUsableDeviceClient>();
    }

    [uLink.RPC]
    public void DOP(bool isOpen, double networkTime)
    {
        IsOpen = isOpen;
        SetState(isOpen);
        _usable.DisplayData.InteractionVerb = IsOpen ? EInteractionVerb.Close : EInteractionVerb.Open;

        var sound = isOpen ? OpenSoundConfig : CloseSoundConfig;
        if(sound == null)
            return;

        // Passes 0.5 when closing and 0 when opening.
        Singleton<AudioManager>.Instance.PlayScheduled(sound, this.transform.position, !this.IsOpen ? 0.5f : 0);
    }
}
