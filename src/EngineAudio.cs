/*
 * Plays a vehicle's engine sound, but only while the main camera is within maxRolloffDistance and
 * the vehicle reports power. Update creates looping AudioSources when both conditions start to
 * hold and destroys them when either stops holding. While sources exist, the RPM from
 * GetEngineData divided by MaxRPM sets the pitch. In FourChannel mode, throttle and RPM also
 * crossfade low/high and accel/decel clips. Sources go on SourceDestinationOverride's object when
 * one is set. On headless builds the clips are destroyed after proxy resolution.
 */
using System;
using uLink;
using UnityEngine;
using Rewired;

[SDKScript]
public class EngineAudio : HurtMonoBehavior, IPostProxyResolutionCallback
{
    public AudioClip lowAccelClip;
    public AudioClip lowDecelClip;
    public AudioClip highAccelClip;
    public AudioClip highDecelClip;

    /// <summary>
    /// FourChannel creates all four sources, while Simple creates only m_HighAccel, so the Simple
    /// branch in Update must touch no other source.
    /// </summary>
    public EngineAudioOptions engineSoundStyle = EngineAudioOptions.FourChannel;

    public float pitchMultiplier = 1.0f;
    public float lowPitchMin = 1.0f;
    public float lowPitchMax = 6.0f;
    /// <summary>
    /// Scales the high clips against the low ones; pitch 3 with pitchMultiplier 1 gives low clips 3
    /// and high clips 0.75.
    /// </summary>
    public float highPitchMultiplier = 0.25f;
    public float maxRolloffDistance = 500;
    public float dopplerLevel = 1;
    public bool useDoppler = true;
    public float MaxRPM = 6800;

    private AudioSource m_LowAccel;
    private AudioSource m_LowDecel;
    private AudioSource m_HighAccel;
    private AudioSource m_HighDecel;
    /// <summary>
    /// Records whether sources exist; Update compares it with shouldSound so sources are only built
    /// or torn down when that state changes.
    /// </summary>
    private bool m_StartedSound;
    private VehicleProxyBase m_CarController;

    private Transform _mainCamera;

    public Transform SourceDestinationOverride;

    public void Start()
    {
        // Update calls into this every frame without a null check, so the component must sit on
        // the same object.
        m_CarController = GetComponent<VehicleProxyBase>();
    }

    private void StartSound()
    {
        m_HighAccel = SetUpEngineAudioSource(highAccelClip);
        if (engineSoundStyle == EngineAudioOptions.FourChannel)
        {
            m_LowAccel = SetUpEngineAudioSource(lowAccelClip);
            m_LowDecel = SetUpEngineAudioSource(lowDecelClip);
            m_HighDecel = SetUpEngineAudioSource(highDecelClip);
        }
        m_StartedSound = true;
    }

    private void StopSound()
    {
        // The null checks let this run after Simple mode, where only m_HighAccel was created.
        if (m_HighAccel != null)
        {
            Destroy(m_HighAccel);
        }
        if (m_HighDecel != null)
        {
            Destroy(m_HighDecel);
        }
        if (m_LowAccel != null)
        {
            Destroy(m_LowAccel);
        }
        if (m_LowDecel != null)
        {
            Destroy(m_LowDecel);
        }
        m_StartedSound = false;
    }

    private void Update()
    {
        if (_mainCamera == null)
        {
            _mainCamera = Singleton<WorldCamera>.Instance.Camera.transform;
        }

        // Comparing squared distances avoids a square root; the default 500 becomes 250000.
        float dist = (_mainCamera.position - transform.position).sqrMagnitude;

        bool shouldSound = dist < maxRolloffDistance * maxRolloffDistance && m_CarController.IsPowered();

        if (m_StartedSound && !shouldSound)
        {
            StopSound();
        }

        if (!m_StartedSound && shouldSound)
        {
            StartSound();
        }

        if (m_StartedSound)
        {
            float rpm;
            float engineThrottle;

            m_CarController.GetEngineData(out rpm, out engineThrottle);
            // A fraction of MaxRPM; 3400 rpm gives 0.5. It is not clamped, so RPM above MaxRPM
            // exceeds 1.
            float engineStep = rpm / MaxRPM;

            // With the defaults, step 0.5 gives 1 + 0.5 * 5 = 3.5; Min then caps any overshoot at
            // lowPitchMax.
            float pitch = ULerp(lowPitchMin, lowPitchMax, engineStep);
            pitch = Mathf.Min(lowPitchMax, pitch);
            if (engineSoundStyle == EngineAudioOptions.Simple)
            {
                m_HighAccel.pitch = pitch * pitchMultiplier * highPitchMultiplier;
                m_HighAccel.dopplerLevel = useDoppler ? dopplerLevel : 0;
                m_HighAccel.volume = 1;
            }
            else
            {
                m_LowAccel.pitch = pitch * pitchMultiplier;
                m_LowDecel.pitch = pitch * pitchMultiplier;
                m_HighAccel.pitch = pitch * highPitchMultiplier * pitchMultiplier;
                m_HighDecel.pitch = pitch * highPitchMultiplier * pitchMultiplier;


                // Abs makes negative throttle count as acceleration; before shaping, accFade and
                // decFade sum to 1.
                float accFade = Mathf.Abs(engineThrottle);
                float decFade = 1 - accFade;
                // The curve 1-(1-x)^2 lifts the middle, so throttle 0.5 gives both fades 0.75
                // instead of 0.5, while 1 and 0 stay at 1 and 0.
                accFade = 1 - (1 - accFade) * (1 - accFade);
                decFade = 1 - (1 - decFade) * (1 - decFade);

                // Zero below step 0.2 and one above 0.8; step 0.5 gives 0.5, which shaping turns
                // into 0.75 for both bands.
                float highFade = Mathf.InverseLerp(0.2f, 0.8f, engineStep);
                float lowFade = 1 - highFade;

                highFade = 1 - (1 - highFade) * (1 - highFade);
                lowFade = 1 - (1 - lowFade) * (1 - lowFade);
                float masterVolume = .6f;

                // Each volume is band fade times throttle fade times 0.6; at full throttle and
                // step 0.5, low accel is 0.75 * 1 * 0.6 = 0.45 and both decel sources are 0.
                m_LowAccel.volume = lowFade  * accFade * masterVolume;
                m_LowDecel.volume = lowFade  * decFade * masterVolume;
                m_HighAccel.volume = highFade * accFade * masterVolume;
                m_HighDecel.volume = highFade * decFade * masterVolume;

                m_HighAccel.dopplerLevel = useDoppler ? dopplerLevel : 0;
                m_LowAccel.dopplerLevel = useDoppler ? dopplerLevel : 0;
                m_HighDecel.dopplerLevel = useDoppler ? dopplerLevel : 0;
                m_LowDecel.dopplerLevel = useDoppler ? dopplerLevel : 0;
            }
        }
    }

    private AudioSource SetUpEngineAudioSource(AudioClip clip)
    {
        // Sound is emitted from the override object when one is assigned, otherwise from this
        // object.
        GameObject atLocation = SourceDestinationOverride != null ? SourceDestinationOverride.gameObject : gameObject;
        AudioSource source = atLocation.AddComponent<AudioSource>();

        source.outputAudioMixerGroup = Singleton<AudioManager>.Instance.GetMixerGroupForType(EAudioMixerGroup.Engine);

        source.clip = clip;
        source.volume = 0;
        source.loop = true;

        // A random start point keeps vehicles sharing a clip from playing in step.
        source.time = UnityEngine.Random.Range(0f, clip.length);
        source.Play();
        source.minDistance = 5;
        // Fully 3D with linear rolloff out to maxRolloffDistance, the same distance at which
        // Update destroys the sources.
        source.spatialBlend = 1;
        source.maxDistance = maxRolloffDistance;
        source.rolloffMode = AudioRolloffMode.Linear;
        // Starts at 0; Update sets the real doppler level from useDoppler each frame while
        // sounding.
        source.dopplerLevel = 0;
        
        return source;
    }



    /// <summary>
    /// Unclamped, so values outside 0..1 extrapolate; 1.2 between 1 and 6 gives 7.
    /// </summary>
    private static float ULerp(float from, float to, float value)
    {
        return (1.0f - value) * from + value * to;
    }

    public void OnPostProxyResolution()
    {
        if (Singleton<GameManager>.Instance.HeadlessBuild)
        {
            lowAccelClip.TryDestroyImmediate();
            lowDecelClip.TryDestroyImmediate();
            highAccelClip.TryDestroyImmediate();
            highDecelClip.TryDestroyImmediate();
        }
    }
}
