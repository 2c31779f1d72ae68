/*
 * Scene-placed settings for one town event: timings, radius, map marker and a guid.
 * CreateNetworkVersion spawns the networked BaseTownEvent from the prefab at this position and
 * hands itself over, which sends the guid to clients.
 */
using System;
using UnityEngine;

[SDKScript(Full = true)]
public class BaseTownEventDataContainer : RefTrackedBehavior<BaseTownEventDataContainer>, ILevelPreBuildStepCallback
{
    public float ShowdownInactiveRequiredTime = 60;
    public float ShutdownStartTime = 400;
    public float Radius = 20;
    public float StartDelay = 60;
    public MapMarkerData MapMarker = new MapMarkerData();

    public string Guid;

    public GameObject NetworkObjectPrefab;
    public BaseTownEvent Instance;

    public BaseTownEventDataContainer() {
    }

    public void OnPostPrebuild() {
    }

    public BaseTownEvent CreateNetworkVersion() {
        var config = NetworkObjectPrefab.GetComponent<NetworkInstantiateConfig>();
        if (config == null) {
            Debug.LogWarning("Town event networked object doesn't have NetworkInstantiateConfig");
            return null;
        }

        var inst = HNetworkManager.Instance.NetInstantiate(config, transform.position, Quaternion.identity, 0, ushort.MaxValue);
        Instance = inst.GetComponent<BaseTownEvent>();
        Instance.SetDataContainer(this);

        return Instance;
    }

    public void OnLevelPreBuildStep() {
        // A new guid is made at each prebuild step, so each container is distinct when clients
        // match it in InitContainer.
        Guid = System.Guid.NewGuid().ToString();
    }
}
