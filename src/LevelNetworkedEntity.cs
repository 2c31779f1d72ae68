/*
 * After proxy resolution, network-instantiates Configuration at this transform with the current
 * scene time, then destroys this placeholder object.
 */
using UnityEngine;

[SDKScript]
public class LevelNetworkedEntity : MonoBehaviour, IPostProxyResolutionCallback
{
    public NetworkInstantiateConfig Configuration;
    
    public void OnPostProxyResolution()
    {
        HNetworkManager.Instance.NetInstantiate(Configuration, transform.position, transform.rotation, GameManager.GetSceneTime(), ushort.MaxValue);
        Destroy(gameObject);
    }
}
