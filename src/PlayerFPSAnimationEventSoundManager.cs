/*
 * Passes first-person animation events to the PlayerAudioManager of GameManager's focused player
 * on clients. Footsteps and sounds each have their own 0.1 s throttle. The target manager is
 * looked up again whenever the focused player changes.
 */
using UnityEngine;

public class PlayerFPSAnimationEventSoundManager : HurtMonoBehavior
{
    public PlayerAudioManager AudioManager;
    public GameObject FocusedPlayer;

    private float _lastStepTime;
    private float _lastGunSound;

    public GameObject MarkerRight;
    public GameObject MarkerLeft;

    // Use this for initialization
    public void Start()
    {
	    setFocusedPlayer();
    }

    public void Update()
    {
        // Checked every frame, so a change of focus is picked up within one frame.
        if(FocusedPlayer == null || Singleton<GameManager>.Instance.FocusedPlayer != FocusedPlayer)
            setFocusedPlayer();
    }

    public void setFocusedPlayer()
    {
        // While GameManager has no focused player, the previous player and manager are kept. If
        // the new player has no PlayerAudioManager, AudioManager becomes null and events are
        // dropped.
        if(Singleton<GameManager>.Instance.FocusedPlayer != null && FocusedPlayer != Singleton<GameManager>.Instance.FocusedPlayer) { 
	        FocusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
	        AudioManager = FocusedPlayer.GetComponent<PlayerAudioManager>();
        }
    }

    public void Footstep()
    {
        if (!uLink.Network.isServer && AudioManager != null)
        {
            if ((Time.time - this._lastStepTime) >= 0.1f)
            {
                this._lastStepTime = Time.time;
                AudioManager.FootStep();
            }
        }
    }

    public void PlaySound(int soundId)
    {
        if (!uLink.Network.isServer && AudioManager != null)
        {
            if ((Time.time - this._lastGunSound) >= 0.1f)
            {
                this._lastGunSound = Time.time;
                AudioManager.PlaySound(soundId);
            }
        }
    }
}
