// Per Level / Lifetime Singleton
// Responsible for letting scripts know if the instance is valid or not,
// (since the GameObject may be destroyed between scenes, but this class is stored outside of MonoBehavior, so it isn't GC'd),
// while simultaneously allowing the LevelSingleton to be lazily resolved post-construction.
using JetBrains.Annotations;

using UnityEngine;

/// <summary>
/// The static fields exist once per closed type T. The constructor records the newest instance.
/// </summary>
[SDKScript( Full = true )]
public class LevelSingleton<T> : HurtMonoBehavior where T : Object
{
    private static double lastCheck = 0;
    private static object _levelInstance = null;

    protected LevelSingleton()
    {
        _levelInstance = this;
    }

    [CanBeNull]
    public static T LevelInstance
    {
        get
        {
            var t = Time.time;

            // Within 5 s of the last check the cached value is returned without a lookup.
            // lastCheck starts at 0, so no lookup happens before Time.time reaches 5.
            if ( t < lastCheck + 5d )
            {
                return _levelInstance as T;
            }

            // A check at t=12 means the next lookup can happen only at t≥17.
            lastCheck = t;

            if ( _levelInstance == null )
            {
                // A scene search runs only when nothing is cached.
                _levelInstance = FindObjectOfType<T>();
            }

            return _levelInstance as T;
        }
    }
}
