/*
 * Once at Awake, routes an audio source's output to the mixer group that AudioManager returns for
 * the selected enum value.
 */
using UnityEngine;

[SDKScript]
public class AssignAudioMixerGroup : HurtMonoBehavior
{
    public AudioSource Source;
    public EAudioMixerGroup MixerGroup;

    void Awake()
    {
        // With no source assigned, the AudioSource on the same object is used.
        if (this.Source == null)
        {
            this.Source = base.GetComponent<AudioSource>();
        }
        this.Source.outputAudioMixerGroup = Singleton<AudioManager>.Instance.GetMixerGroupForType(this.MixerGroup);
    }
}
