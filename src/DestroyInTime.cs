/*
 * Removes a network-instantiated object on the server after DestroyDelay seconds: OnNetInstantiate
 * restarts DelayDestroy, which, when LOSCheckOnDestroy is set, keeps waiting LOSRetryTime seconds
 * while PlayerHasLOS finds a subscribed player with a clear ray to the object, then optionally
 * returns the object to the pool and net-destroys it. SetActive(false) stops the pending
 * coroutine; setting it true does not start a new one.
 */
using System.Collections;
using UnityEngine;
using uLink;

public class DestroyInTime : HurtMonoBehavior
{
    public bool LOSCheckOnDestroy;

    public bool ReturnToPool;

    private bool _active = true;

    public float DestroyDelay = 30f;

    public float LOSRetryTime = 120f;

    public void OnNetInstantiate()
    {
        _active = true;
        if (uLink.Network.isServer)
        {
            // Stopping first keeps a reused pooled object from running two countdowns at once.
            StopAllCoroutines();
            if (_active)
            {
                StartCoroutine(DelayDestroy());
            }
        }
    }

    private IEnumerator DelayDestroy()
    {
        yield return new WaitForSeconds(DestroyDelay);
        if (LOSCheckOnDestroy)
        {
            while (PlayerHasLOS())
            {
                yield return new WaitForSeconds(LOSRetryTime);
            }
        }
        if (ReturnToPool)
        {
            Singleton<GameObjectPool>.Instance.ReturnObject(gameObject);
        }
        Singleton<HNetworkManager>.Instance.NetDestroy(networkView);
    }

    private bool PlayerHasLOS()
    {
        Component component = this;
        Vector3 origin = component.transform.position + Vector3.up * 0.5f;
        LayerMask terrainAndConstructions = LayerMaskManager.TerrainAndConstructions;
        System.Collections.Generic.List<uLink.NetworkPlayer> subscribedPlayers = Singleton<HNetworkManager>.Instance.GetNetworkGroupData(base.networkView).SubscribedPlayers;
        for (int i = 0; i < subscribedPlayers.Count; i++)
        {
            PlayerSession session = Singleton<GameManager>.Instance.GetSession(subscribedPlayers[i]);
            if (session == null || session.WorldPlayerEntity == null)
            {
                continue;
            }
            Transform playerTransform = session.WorldPlayerEntity.Transform;
            Vector3 end = playerTransform.position + Vector3.up * 1.05f;
            // No hit on terrain or constructions along the segment from 0.5 above the object to
            // 1.05 above the player counts as the player seeing it; sessions without a world
            // player are skipped.
            if (!Physics.Raycast(origin, end - origin, (end - origin).magnitude, (int)terrainAndConstructions))
            {
                return true;
            }
        }
        return false;
    }

    public void SetActive(bool active)
    {
        _active = active;
        if (!active)
        {
            StopAllCoroutines();
        }
    }
}
