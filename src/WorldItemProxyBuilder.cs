/*
 * When network-instantiated, looks up an item from the view's initial data through
 * GlobalItemManager and logs it; the mesh fields are never assigned here.
 */
using UnityEngine;

[SDKScript]
public class WorldItemProxyBuilder : HurtMonoBehavior
{
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;
    private MeshCollider _meshCollider;

    public void Awake()
    {
    }

    public void OnNetInstantiate()
    {
        Debug.Log("WorldItemBuilder.OnNetInstantiate");
        var item = Singleton<GlobalItemManager>.Instance.GetItem(networkView.InitialData, true);
        Debug.Log("Item was :" + item);
    }
}
