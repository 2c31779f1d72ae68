/*
 * Holds the current graphics, audio, display and language options. It loads them as JSON from the
 * "HWConfig" key, applies them to Unity's quality settings, screen, audio mixer and localisation,
 * and saves them back. Start and ReloadOptions load, validate, apply and then save.
 * SetNewConfiguration saves first and then applies. Applying raises OnInvalidated listeners, then
 * applies the settings itself, then notifies the focused player's PlayerOptions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class OptionsManager : Singleton<OptionsManager>
{
    /// <summary>
    /// Filled lazily by CurrentOptions if read before Start loads it.
    /// </summary>
    private OptionsConfiguration _currentOptions;
    public ControlMappingQuery ControlMappingQuery;
    public AudioMixer Mixer;
    public ConfigurationAction OnInvalidated;
    public OnLanguageChangedEvent OnLanguageChanged;

    private OptionsManager()
    {
        // Created in the constructor so listeners can subscribe before Awake; Invalidated does
        // nothing while it is null.
        OnInvalidated = new ConfigurationAction();
    }

    public OptionsConfiguration CurrentOptions
    {
        get
        {
            if (_currentOptions == null)
            {
                LoadFromPrefs(out _currentOptions);
            }

            return _currentOptions;
        }
    }

    public override void Awake()
    {
        base.Awake();

        ControlMappingQuery = new ControlMappingQuery();
        // OnLanguageChanged is invoked without a null check, and this subscription is what gives
        // it a target.
        OnLanguageChanged += ControlMappingQuery.Clear;

        // Reading CurrentOptions here triggers the lazy load from preferences before Start runs.
        CurrentOptions.CurrentLanguage = I2.Loc.LocalizationManager.CurrentLanguage;
    }

    void OnOptionsInvalidated(OptionsConfiguration newOptions)
    {
        // Shadow quality selects the whole quality level (Off 0 to High 3); the preset is switched
        // first because the assignments below then override parts of it.
        switch (newOptions.ShadowQuality)
        {
            case OptionsConfiguration.EShadowQuality.High:
                QualitySettings.SetQualityLevel(3);
                break;
            case OptionsConfiguration.EShadowQuality.Medium:
                QualitySettings.SetQualityLevel(2);
                break;
            case OptionsConfiguration.EShadowQuality.Low:
                QualitySettings.SetQualityLevel(1);
                break;
            case OptionsConfiguration.EShadowQuality.Off:
                QualitySettings.SetQualityLevel(0);
                break;
        }

        QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
        QualitySettings.maxQueuedFrames = newOptions.MaxQueuedFrames;
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;

        // In the editor the monitor and resolution are left alone.
        if (!Application.isEditor)
        {
            ConfigurationManager.SetInt("UnitySelectMonitor", newOptions.DisplayIndex);
            SetResolutionFromIndex(newOptions.Resolution, newOptions.Fullscreen);
        }

        switch (newOptions.AnimationQuality)
        {
            case OptionsConfiguration.EAnimationQuality.High:
                QualitySettings.blendWeights = BlendWeights.FourBones;
                break;
            case OptionsConfiguration.EAnimationQuality.Medium:
                QualitySettings.blendWeights = BlendWeights.TwoBones;
                break;
            // Low, and any unlisted value, fall back to two bones like Medium.
            default:
                QualitySettings.blendWeights = BlendWeights.TwoBones;
                break;
        }

        QualitySettings.realtimeReflectionProbes = newOptions.RealtimeReflectionProbes;

        switch (newOptions.TextureResolution)
        {
            case OptionsConfiguration.ETextureResolution.Full:
                // A texture limit of 1 skips the top mip level, so Half loads textures at half
                // size.
                QualitySettings.masterTextureLimit = 0;
                break;
            case OptionsConfiguration.ETextureResolution.Half:
                QualitySettings.masterTextureLimit = 1;
                break;
        }

        // 0 = Don't sync
        // 1 = Every V Blank
        // 2 = Every Second V Blank
        switch (newOptions.VSync)
        {
            case OptionsConfiguration.EVsync.DontSync:
                QualitySettings.vSyncCount = 0;
                break;
            case OptionsConfiguration.EVsync.EveryFrame:
                QualitySettings.vSyncCount = 1;
                break;
            case OptionsConfiguration.EVsync.EverySecondFrame:
                QualitySettings.vSyncCount = 2;
                break;
        }

        var lang = newOptions.CurrentLanguage;
        // Switches only for a non-empty language that differs from the current one; handlers run
        // before the localisation manager changes, so they still see the old language.
        if (!string.IsNullOrEmpty(lang) && lang != I2.Loc.LocalizationManager.CurrentLanguage)
        {
            if (I2.Loc.LocalizationManager.HasLanguage(lang, true, true, true))
            {
                OnLanguageChanged(lang);
                I2.Loc.LocalizationManager.CurrentLanguage = lang;
            }
            else
            {
                Debug.LogWarning(string.Format("Language \"{0}\" is not supported.", lang));
            }
        }

        // PotatoMode halves the LOD bias, so lower detail levels kick in at shorter distances.
        QualitySettings.lodBias = newOptions.PotatoMode ? 0.5f : 1.0f;

        // SFX is set to a constant, while the other groups get their 0–100 slider value converted
        // by ConvertToAttenuation.
        Mixer.SetFloat("SFX", 1f);
        Mixer.SetFloat("Master", ConvertToAttenuation(newOptions.MasterVolume));
        Mixer.SetFloat("Voice", ConvertToAttenuation(newOptions.VoiceChatVolume));
        Mixer.SetFloat("Music", ConvertToAttenuation(newOptions.MusicVolumeAlt));

        ControlMappingQuery.Clear(string.Empty);
    }

    public static Resolution[] GetResolutions()
    {
        var res = Screen.resolutions.ToList();

        // Walks backwards so RemoveAt does not shift unvisited entries; e.g. 1280x720 is dropped
        // because its height is below 768.
        for (int i = res.Count - 1; i >= 0; i--)
        {
            var r = res[i];
            if (r.width < 1024 || res[i].height < 768)
            {
                res.RemoveAt(i);
            }
        }

        return res.ToArray();
    }

    public void SetResolutionFromIndex(int index, bool full)
    {
        var resolution = GetResolution(index);
        SetResolution(resolution, full);
    }

    private static Resolution GetResolution(int index)
    {
        var res = GetResolutions();
        // An out-of-range index falls back to the last filtered entry; if no resolution passes the
        // filter, res[-1] throws.
        if (index < 0 || index > res.Length - 1)
        {
            index = res.Length - 1;
        }

        return res[index];
    }

    void SetResolution(Resolution r, bool full)
    {
        Debug.Log(string.Format("setting res to width:{0}, height:{1}, fullscreen:{2}, displayIndex:{3}",
            r.width, r.height, full, ConfigurationManager.GetInt("UnitySelectMonitor", 0)));
        StartCoroutine(ForceDisplayChange(r, full));
    }

    /// <summary>
    /// For fullscreen it first switches to 1x1 windowed, waits a frame, then sets the target size
    /// (at least 1024x768). The cursor is unlocked during the change and restored one frame after
    /// it.
    /// </summary>
    System.Collections.IEnumerator ForceDisplayChange(Resolution r, bool full)
    {
        if (full)
        {
            Screen.SetResolution(1, 1, !full);
        }

        var cursorState = Cursor.lockState;
        Cursor.lockState = CursorLockMode.None;

        yield return null;
        Screen.SetResolution(
            System.Math.Max(r.width, 1024),
            System.Math.Max(r.height, 768),
            full);

        yield return null;

        Cursor.lockState = cursorState;
    }

    void Start()
    {
        // Load, validate, apply, then commit, so the saved copy reflects the validated values.
        LoadFromPrefs(out _currentOptions);
        _currentOptions.ValidateOptions();
        Invalidated();
        CommitConfiguration(_currentOptions);

        if (!Singleton<GameManager>.Instance.HeadlessBuild)
        {
            // systemMemorySize is in megabytes; LowRamMode is forced after the commit, so this
            // call does not save it.
            if (SystemInfo.systemMemorySize < 5000)
            {
                Debug.Log("Forcing low ram mode given system memory below 5gb: " + SystemInfo.systemMemorySize);
                CurrentOptions.LowRamMode = true;
            }
        }
    }

    /// <summary>
    /// WARNING: This will discard any unsaved changes!
    /// </summary>
    public void ReloadOptions()
    {
        LoadFromPrefs(out _currentOptions);
        _currentOptions.ValidateOptions();
        Invalidated();
        CommitConfiguration(_currentOptions);
    }

    /// <summary>
    /// Defaults are used only when "HWConfig" is missing; DisplayIndex always comes from its own
    /// key, overriding the JSON value.
    /// </summary>
    void LoadFromPrefs(out OptionsConfiguration config)
    {
        config = GetDefaultOptionsConfiguration();
        if (ConfigurationManager.HasKey("HWConfig"))
        {
            var configValue = ConfigurationManager.GetString("HWConfig", string.Empty);
            config = JsonUtility.FromJson<OptionsConfiguration>(configValue);
        }
        else
        {
            Debug.Log("No saved options found: setting to default.");
        }

        config.DisplayIndex = ConfigurationManager.GetInt("UnitySelectMonitor", 0);

        InputUtilites.LoadInputMappingFromPreferences();

        config.ValidateOptions();
    }

    /// <summary>
    /// The display index is saved under its own key as well as inside the JSON document.
    /// </summary>
    private void CommitConfiguration(OptionsConfiguration config)
    {
        string fullDocument = JsonUtility.ToJson(config);
        ConfigurationManager.SetString("HWConfig", fullDocument);
        ConfigurationManager.SetInt("UnitySelectMonitor", config.DisplayIndex);
    }

    public void Invalidated()
    {
        if (OnInvalidated != null)
        {
            try
            {
                // External listeners run before the settings are applied here; an exception from
                // any step is logged and rethrown, leaving the remaining steps undone.
                OnInvalidated.Invoke(_currentOptions);
                OnOptionsInvalidated(_currentOptions);

                if (Singleton<GameManager>.Instance.FocusedPlayer != null)
                {
                    PlayerOptions options = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerOptions>();

                    if (options != null)
                    {
                        options.OptionsChangedClient(_currentOptions);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
                throw;
            }
        }
    }

    public static float ConvertToAttenuation(float scale)
    {
        // Mathf.Log is the natural log: 100 gives about 0.2, 50 about -13.5, and 0 about -92.1;
        // the 0.01 offset keeps 0 from reaching log(0).
        return 20.0f * Mathf.Log(scale / 100.0f + 0.01f);
    }

    public void SetNewConfiguration(OptionsConfiguration config)
    {
        // Saved before being applied, so the new settings persist even if applying them throws.
        config.PropagatePotato();
        _currentOptions = config;
        CommitConfiguration(_currentOptions);
        Invalidated();
    }

    public OptionsConfiguration GetDefaultOptionsConfiguration()
    {
        return new OptionsConfiguration();
    }

    public delegate void OnLanguageChangedEvent(string lang);
}

/// <summary>
/// A concrete subclass so the event can be serialized and wired up in the inspector.
/// </summary>
[System.Serializable]
public class ConfigurationAction : UnityEngine.Events.UnityEvent<OptionsConfiguration>
{
}
