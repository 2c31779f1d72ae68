/*
 * Scene marker tagged with a group key. Its static queries add the game objects of registered
 * markers that share a key, optionally within a sphere, to a list the caller supplies. OccupiedBy
 * holds an object placed at the marker and is not serialized.
 */
using UnityEngine;
using System.Collections.Generic;

[SDKScript(Full = true)]
public class SceneLocationMarker : RefTrackedBehavior<SceneLocationMarker>
{
    public bool DebugSpawns;
    
    [System.NonSerialized]
    public GameObject OccupiedBy;

    public KeyObject GroupKey;

    private void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Appends to resutlBuffer without clearing it, so earlier contents stay. Keys are compared
    /// with ==.
    /// </summary>
    public static void GetFilteredList(KeyObject key, List<GameObject> resutlBuffer)
    {
        var outputBuffer = resutlBuffer;
        var iter = GetEnumerator();
        while (iter.MoveNext())
        {
            var Spawnpt = iter.Current.Value;
            if (Spawnpt.GroupKey == key)
            {
                outputBuffer.Add(Spawnpt.gameObject);
            }
        }
    }

    /// <summary>
    /// Compares squared distances and is strict: with radius 3, only markers closer than 3 units
    /// are added.
    /// </summary>
    public static void GetFilteredListInSphere(KeyObject key, Vector3 position, float radius, List<GameObject> resutlBuffer)
    {
        var outputBuffer = resutlBuffer;
        var iter = GetEnumerator();
        var r2 = radius * radius;
        while (iter.MoveNext())
        {
            var spawnPoint = iter.Current.Value;
            if (spawnPoint.GroupKey == key)
            {
                var offset = position - spawnPoint.transform.position;
                if (offset.sqrMagnitude < r2)
                    outputBuffer.Add(spawnPoint.gameObject);
            }
        }
    }

    /// <summary>
    /// Occupied only when OccupiedBy exists, is active in the hierarchy and stands within 4 units
    /// of the marker, checked as squared distance under 16.
    /// </summary>
    public bool IsOccupied()
    {
        const float NearbyDistance = 4f;
        return OccupiedBy != null &&
            OccupiedBy.activeInHierarchy &&
            (OccupiedBy.transform.position - transform.position).sqrMagnitude < NearbyDistance*NearbyDistance;

    }
}
