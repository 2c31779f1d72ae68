/*
 * Starts Sound through AudioManager at this object's position, attached to this transform, each
 * time the component is enabled. It cancels that session when disabled, so each enable owns one
 * session.
 */
using UnityEngine;

[SDKScript]
public class SimpleLoopingAudio : MonoBehaviour
{
    public ImpulseSoundConfig Sound;
    private AudioSourceSession _session;

    public void OnEnable()
    {
        this._session = Singleton<AudioManager>.Instance.Play(this.Sound, base.transform.position, false, base.transform, float.MaxValue);
    }

    public void OnDisable()
    {
        if(this._session != null)
        {
            this._session.Cancel();
            this._session = null;
        }
    }
}
