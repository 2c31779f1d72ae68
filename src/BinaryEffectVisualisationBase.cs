/*
 * Base for visuals shown while an entity has any of a chosen set of binary effects. Awake finds
 * the nearest IBinaryEffectManager among the ancestors and subscribes; each invalidation
 * recomputes Active and, on a change, calls Activate or a teardown. Subclasses override Activate,
 * TearDown, InstantTearDown and Think, and Update calls Think only while Active.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public abstract class BinaryEffectVisualisationBase : HurtMonoBehavior, IBinaryEffectProxy, IProxyResolutionCallback
{
    public bool Active;

    public List<EntityBinaryEffect> Triggers;

    private HashSet<EntityBinaryEffect> _runtimeLookup;

    private IBinaryEffectManager _manager;
    
    protected bool IsTearingDown;
    
    public void Awake()
    {
        _manager = transform.GetComponentByInterfaceInAncestors<IBinaryEffectManager>();

        if (_manager == null)
        {
            Debug.LogWarning("No ProxyBinaryEffectManager found!", this);
            enabled = false;
            return;
        }

        _runtimeLookup = new HashSet<EntityBinaryEffect>(Triggers);
        _manager.Invalidated += OnManagerInvalidated;
    }

    private void OnManagerInvalidated()
    {
        var lastActive = Active;
        // Active whenever the manager's current effects share at least one element with Triggers.
        Active = _manager.GetCurrentBinaryEffects().Overlaps(_runtimeLookup);

        if (lastActive != Active)
        {
            if (Active)
            {
                Activate();
            }
            else if (!Active)
            {
                IsTearingDown = true;
                // A coroutine runs only on an active, enabled component, and a destroying manager
                // needs immediate cleanup, so either case falls back to InstantTearDown.
                if (isActiveAndEnabled && !_manager.IsDestroying)
                {
                    StartCoroutine(TearDown());
                }
                else
                {
                    InstantTearDown();
                }
            }
        }
    }

    protected virtual void Activate()
    {
        
    }

    protected virtual IEnumerator TearDown()
    {
        InstantTearDown();
        yield break;
    }
    
    protected virtual void InstantTearDown()
    {
        IsTearingDown = false;
    }

    protected void Update()
    {
        if (!Active) return;
        Think();
    }

    protected virtual void Think()
    {
     
    }

    public void OnDestroy()
    {
        if (_manager == null)
        {
            return;
        }
        _manager.Invalidated -= OnManagerInvalidated;
    }

    public void ResolveProxyReferences()
    {
        // On headless builds the prefab is stripped for the server.
        if (Singleton<GameManager>.Instance.HeadlessBuild)
            gameObject.StripPrefabForServer();
    }
}
