/*
 * Marker drawn as a unit wire cube, holding spawn settings for one object. It has no spawn logic
 * of its own.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
public class ObjectSpawnPoint : RefTrackedBehavior<ObjectSpawnPoint>
{
    
    public SpawnObjectBuilder Object;
    public int SpawnRate = 1;
    public float Probability = 1f;
    public float CastDistance = 1f;
    public bool RequiresGroundMarker = true;

    public void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, Vector3.one);
    }
}
