/*
 * Player spawn point that accepts any player at once, with priority 0 and an empty label. Its real
 * work is GetSpawnPosition, which places the player 0.4 units above the first surface found below
 * the point.
 */
using UnityEngine;

[SDKScript(Full = true)]
public class PlayerSpawnPoint : RefTrackedBehavior<PlayerSpawnPoint>, ISpawnPoint
{
    public int TeamId;

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(transform.position + Vector3.up, new Vector3(1, 2, 1));
    }

    public byte GetSpawnPriority()
    {
        return 0;
    }

    /// <summary>
    /// Casts down against terrain, constructions and machines up to three times: from 100 units up
    /// over 200, from 10 up over 100, then from 2000 up over 10000. If all three miss, the plain
    /// transform position is returned. For example, a point at y 50 over ground at y 20 gives y
    /// 20.4 from the first cast.
    /// </summary>
    public Vector3 GetSpawnPosition()
    {
        Vector3 fallback = transform.position;
        LayerMask terrainMask = LayerMaskManager.TerrainConstructionsMachines;
        RaycastHit hit;

        if (Physics.Raycast(fallback + Vector3.up * 100f, Vector3.down, out hit, 200f, terrainMask))
        {
            return hit.point + Vector3.up * .4f;
        }

        if (Physics.Raycast(fallback + Vector3.up * 10f, Vector3.down, out hit, 100f, terrainMask))
        {
            return hit.point + Vector3.up * .4f;
        }

        if (Physics.Raycast(fallback + Vector3.up * 2000f, Vector3.down, out hit, 10000f, terrainMask))
        {
            return hit.point + Vector3.up * .4f;
        }

        return fallback;
    }

    public bool CanSpawnPlayer(PlayerIdentity identity)
    {
        return true;
    }

    public double GetSpawnAvailableTime(PlayerIdentity identity)
    {
        return 0f;
    }

    public void OnPlayerSpawned(PlayerIdentity playerIdentity)
    {
    }

    public string GetSpawnLabel()
    {
        return string.Empty;
    }

    public string GetSpawnOptionFormat()
    {
        return string.Empty;
    }
}
