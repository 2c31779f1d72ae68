/*
 * Starts an audio session from Config when powered and cancels it when unpowered, disabled or
 * network-destroyed.
 */
using UnityEngine;

public class MachineComponentPoweredAudio : HurtMonoBehavior, IClientMachineComponent
{
    public ImpulseSoundConfig Config;

    private AudioSourceSession _session;

    public void SetPowered(bool powered)
    {
        // When powered and the session is still running at the next audio time step, nothing
        // changes. A finished or missing session is started again, so repeated powered calls do
        // not stack sounds.
        if ((!powered ? false : this._session != null) && !this._session.IsFinished(AudioSettings.dspTime + Time.deltaTime))
        {
            return;
        }
        if (powered)
        {
            this._session = Singleton<AudioManager>.Instance.Play(this.Config, base.transform.position, false, base.transform, float.MaxValue);
            return;
        }
        if (!powered && this._session != null)
        {
            this._session.Cancel();
            this._session = null;
        }
    }

    public void SendMachineMessage(EMachineMessage message, object param = null)
    {
    }

    public void OnNetDestroy()
    {
        if (this._session != null)
        {
            this._session.Cancel();
            this._session = null;
        }
    }

    public void OnDisable()
    {
        if (this._session != null)
        {
            this._session.Cancel();
            this._session = null;
        }
    }
}
