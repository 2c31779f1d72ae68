using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Sets the volume of every registered non-positional ambient source each frame, then lets each one
/// advance its playback.
/// </summary>
public class Non3DSoundManager : Singleton<Non3DSoundManager>
{
    public AudioMixerGroup DefaultMixerGroup;
    public List<IAmbientSource> AmbientSources;

    private Non3DSoundManager()
    {
        this.AmbientSources = new List<IAmbientSource>();
    }

    public void Update()
    {
        if (this.AmbientSources == null)
        {
            return;
        }

        // Running sum of total weights of all of our sources (grouped by blend type).
        // All IAmbientSources that are Greedy have their weight added to `greedySum`.
        float greedySum = 0f;
        // `totalSum` is the sum of the weights of all sources with a blend type of `Sum`.
        float totalSum = 0f;
        // First pass: sums the weights so that shares can be worked out in the second pass.
        for (var i = 0; i < this.AmbientSources.Count; i++)
        {
            var source = this.AmbientSources[i];
            var blend = source.GetBlendType();
            var weight = source.GetWeight();
            switch (blend)
            {
                case EAmbientBlendType.Normalize:
                    totalSum += weight;
                break;

                case EAmbientBlendType.Greedy:
                    greedySum += weight;
                break;
            }
        }

        // Our "tick" value that will be passed to Think() for each source.
        float tick = Time.deltaTime;

        for (var i = 0; i < this.AmbientSources.Count; i++)
        {
            var currentSource = this.AmbientSources[i];
            var blendType = currentSource.GetBlendType();

            //Summable items aren't greedy, so they share overall volume for summable
            if ((blendType == EAmbientBlendType.Normalize))
            {
                float weight = (this.AmbientSources[i].GetWeight());
                // Division binds before the subtraction, so greedy weight is taken off the share
                // rather than off totalSum. Example: weight 1, totalSum 2 and greedySum 0.3 gives
                // 0.5 − 0.3 = 0.2. A totalSum of zero gives silence.
                currentSource.SetVolume(totalSum != 0f ? Mathf.Clamp01((weight / totalSum - greedySum)) : 0f);
            }
            else //is greedy or overlay
            {
                currentSource.SetVolume(Mathf.Clamp01(currentSource.GetWeight()));
            }

            // Runs after SetVolume, so for Sum sources a clip chosen this tick is first given its
            // volume on the next frame.
            currentSource.Think(tick);
        }
    }

    public void AddAmbientSource(IAmbientSource audioSource)
    {
        if (audioSource == null)
        {
            return;
        }
        this.AmbientSources.Add(audioSource);
    }

    public void RemoveAmbientSource(IAmbientSource source)
    {
        // Releases the pooled AudioSource before unregistering. A null source throws here.
        source.CleanUp();
        this.AmbientSources.Remove(source);
    }
}
