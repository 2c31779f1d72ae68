/*
 * Tracks which buoyancy objects are inside this water volume. OnTriggerStay collects the objects
 * touching the trigger into _frameBroadCollisions. The next FixedUpdate compares that set with
 * _activePlayers, calls Exit for objects that are gone and Enter for new ones, and then clears the
 * collected set. Enter and Exit register and unregister this collider on the object itself.
 */
using UnityEngine;
using System.Collections.Generic;

[SDKScript]
public class WaterCollider : HurtMonoBehavior
{
    public float      SurfaceHeight;
    public MeshCollider ConcaveCollider;

    readonly HashSet<IBuoyancyObject> _activePlayers         = new HashSet<IBuoyancyObject>();
    readonly HashSet<IBuoyancyObject> _frameBroadCollisions  = new HashSet<IBuoyancyObject>();
    /// <summary>
    /// Scratch list for the objects to add or remove, because a HashSet cannot be changed while it
    /// is being enumerated.
    /// </summary>
    readonly List<IBuoyancyObject>    _tempBuffer            = new List<IBuoyancyObject>();

    public void Enter(IBuoyancyObject cache)
    {
        cache.AddWaterCollider( this );
    }

    public void Exit(IBuoyancyObject cache)
    {
        cache.RemoveWaterCollider( this );
    }

    public void FixedUpdate()
    {
        var e = _activePlayers.GetEnumerator();
        _tempBuffer.Clear();

        while ( e.MoveNext() )
        {
            if ( !_frameBroadCollisions.Contains( e.Current ) )
            {
                _tempBuffer.Add( e.Current );
            }
        }

        for ( int i = 0; i < _tempBuffer.Count; i ++ )
        {
            var p = _tempBuffer[ i ];

            Exit(p);
            _activePlayers.Remove(p);
        }

        _tempBuffer.Clear();
        e = _frameBroadCollisions.GetEnumerator();


        while ( e.MoveNext() )
        {
            if ( !_activePlayers.Contains( e.Current ) )
            {
                _tempBuffer.Add( e.Current );
            }
        }

        for ( int i = 0; i < _tempBuffer.Count; i ++ )
        {
            var p = _tempBuffer[ i ];

            Enter(p);
            _activePlayers.Add(p);
        }

        // Cleared so the next step starts empty; an object must be reported again to count as
        // still inside.
        _frameBroadCollisions.Clear();
    }

    void OnTriggerStay(Collider hitCollider)
    {
        // Resolves the touching collider to a buoyancy object, first through a player found from
        // the collider's parent and then through a hitbox's network view, which takes precedence.
        if(hitCollider.transform.parent == null) return;

        PlayerStatManager playerStats = PlayerStatManager.GetByTransform( hitCollider.transform.parent );

        IBuoyancyObject outObj = null;

        if(playerStats != null)
        {
            outObj = playerStats.RefCache.Motor;
        }

        HitboxIdentifier identifier = HitboxIdentifier.GetByTransform( hitCollider.transform );

        if ( identifier != null && identifier.NetworkView != null )
        {
            var networkBuoyancy = identifier.NetworkView.GetComponentByInterface<IBuoyancyObject>();

            if ( networkBuoyancy != null )
            {
                outObj = networkBuoyancy;
            }
        }

		if ( outObj == null )
        {
			return;
		}

		RaycastHit hit;
		// With a concave collider, the object counts as inside only if a ray from 100 units above
		// it, cast down for 500 units, hits the Water layer.
		if ( ConcaveCollider != null && !Physics.Raycast( outObj.GetGameObject().transform.position + (Vector3.up * 100f), Vector3.down, out hit, 500f, (int)LayerMaskManager.Water ) )
        {
			return;
		}

        _frameBroadCollisions.Add( outObj );
    }

    /// <summary>
    /// SurfaceHeight is an offset from the transform; for example, y 10 plus 2 gives 12.
    /// </summary>
    public float GetWorldSpaceSurfaceHeight()
    {	
		return transform.position.y + SurfaceHeight;
	}
}
