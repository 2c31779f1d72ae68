/*
 * Loads audio clips from Resources by path and caches each successful load, so later requests for
 * that path skip Resources.Load.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioClipResourceLoader : Singleton<AudioClipResourceLoader>
{
    Dictionary<string, AudioClip>  _clipPathMapping;

    AudioClipResourceLoader()
    {
        _clipPathMapping = new Dictionary<string, AudioClip>();
    }

    public AudioClip GetClip(string path)
    {
        AudioClip   clip;
        // A cache miss falls through to LoadClip, which fills the cache. Failed loads are not
        // stored, so each later request for that path loads and logs again.
        if (!_clipPathMapping.TryGetValue(path, out clip))
        {
            clip = LoadClip(path);
        }
        return clip;
    }

    public AudioClip LoadClip(string path)
    {
        AudioClip   clip = Resources.Load<AudioClip>(path);
        if (clip == null)
        {
            Debug.LogError("Failed to load audio clip at " + path);
            return null;
        }

        _clipPathMapping.Add(path, clip);
        return clip;
    }
}
