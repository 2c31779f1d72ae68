/*
 * On the server, network-spawns Prefab near the target. Placement is on terrain or constructions
 * below a random point in a circle. The new spawn carries the source level, a freshly drawn value
 * and either the source rarity or the override.
 */
using ParadoxNotion.Design;

using UnityEngine;

public class SpawnMutatorSpawnPrefab : SpawnMutatorBase
{
    public GameObject Prefab;
    public bool OverrideRarity;
    public ERarity Rarity;

    public float SpawnRadiusOffset = 1f;
    public override void ProcessBase(GameObject target, SpawnEventSourceData sourceData, HurtRandom random)
    {
        //This is generating new sourceData to spawn the target with
        ushort newGuidyData = (ushort)(random.Range(0, ushort.MaxValue));

        // The value drawn just above is taken from the random source before this check, so clients
        // draw it too.
        if (!uLink.Network.isServer)
            return;

        if (Prefab == null)
        {
            Debug.LogError("Cannot spawn a null prefab");
            return;
        }

        // The prefab needs a NetworkInstantiateConfig; without one an error is logged and nothing
        // spawns.
        var config = Prefab.GetComponent<NetworkInstantiateConfig>();
        if (config == null)
        {
            Debug.LogError(string.Format("prefab {0} had no NetworkInstantiateConfig, could not be spawned", Prefab.name));
            return;
        }

        Vector3 pos = GetOffsetSpawnPoint(target.transform.position, SpawnRadiusOffset);
        Quaternion rot = target.transform.rotation;

        // Level and the drawn value are packed into one int of initial data for the instantiate
        // call.
        int init0 = SpawnUtilities.PackInitialData(sourceData.Level, newGuidyData);
        HNetworkManager.Instance.NetInstantiate(uLink.NetworkPlayer.server, config, pos, rot, init0, (ushort)(OverrideRarity ? Rarity : sourceData.Rarity));
    }
    /// <summary>
    /// Makes up to 10 attempts. Each takes a point in a circle of the given radius, passes it
    /// through x0z(1000), adds the origin and casts down 2000 units against
    /// TerrainAndConstructions. The first hit point is returned, and the origin is returned if all
    /// attempts miss. It uses UnityEngine.Random, not the spawn's random source.
    /// </summary>
    private static Vector3 GetOffsetSpawnPoint(Vector3 origin, float radius)
    {
        // try 10 times to find a valid var
        for (var i = 0; i < 10; i++)
        {
            var spread = (Random.insideUnitCircle * radius).x0z(1000);
            RaycastHit hit;
            if (Physics.Raycast(spread + origin, Vector3.down, out hit, 2000f, (int)LayerMaskManager.TerrainAndConstructions))
            {
                return hit.point;
            }
        }
        return origin; // give up and spawn on initial point 
    }

    public override string ToString()
    {
        // Shows the prefab name, plus the override rarity when one is set.
        return Prefab != null ? string.Format("Spawn {0} {1}", Prefab.name, OverrideRarity ? Rarity.ToString() : string.Empty) : "Spawn null prefab";
    }
    
}
