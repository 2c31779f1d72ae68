/*
 * On the server, once the level has loaded, network-instantiates Prefab at this transform, unless
 * a Machines-layer object built from the same prefab already stands there.
 */
using UnityEngine;

public class LevelNetworkedObjectSpawner : HurtMonoBehavior
{
    public GameObject Prefab;

    public void Awake()
    {
        if (!uLink.Network.isServer)
            return;

        GameManager.Instance.OnLevelLoadFinish += OnLevelLoadFinish;
    }
    
    private void OnLevelLoadFinish()
    {
        // The 20-unit sphere only gathers candidates. The 0.1-unit distance check decides whether
        // a candidate counts as already present; if none does, the code after the loop spawns a
        // new one.
        Collider[] colliders = Physics.OverlapSphere(transform.position, 20f, (int)LayerMaskManager.Machines);
        foreach (Collider collider in colliders)
        {
            HNetworkView networkView = collider.HNetworkView();
            if (networkView == null)
                continue;

            if (networkView.SourceConfig.Prefab.gameObject != Prefab) 
                continue;

            if (Vector3.Distance(collider.transform.position, transform.position) >= .1f)
                continue;

            return;
        }
        NetworkInstantiateConfig instantiateConfig = Prefab.GetComponent<NetworkInstantiateConfig>();
        GameObject instance = HNetworkManager.Instance.NetInstantiate(instantiateConfig, transform.position, transform.rotation, 0, ushort.MaxValue);
    }
}
