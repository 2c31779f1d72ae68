/*
 * Logs a warning at each lifecycle callback, including network instantiation, so the order of
 * these calls shows in the log.
 */
using UnityEngine;

public class GameObjectMonitor : HurtMonoBehavior
{
    public void Awake()
    {
        Debug.LogWarning( "Awake" );
    }

    public void Start()
    {
        Debug.LogWarning( "Start" );
    }

    public void OnNetInstantiate()
    {
        Debug.LogWarning( "OnNetInstantiate" );
    }

    public void OnDisable()
    {
        Debug.LogWarning( "OnDisable" );
        // Also logs the name of the object holding EffectManager.Instance when it is not the
        // EffectManager on this object.
        if ( EffectManager.Instance != GetComponent<EffectManager>() )
        {
            Debug.Log( "Not the same " + EffectManager.Instance.gameObject.name );
        }
    }

    public void OnDestroy()
    {
        Debug.LogWarning( "OnDestroy" );
    }
}
