/*
 * Makes sure that, on the server, one networked crafter built from Prefab stands at this transform
 * once the level has loaded, and gives it this spawner's RecipeList. An existing match is reused;
 * otherwise a new one is network-instantiated.
 */
using UnityEngine;
using uLink;

public class LevelCrafterSpawner : HurtMonoBehavior
{
    public GameObject      Prefab;
    public RecipeList[]    RecipeList;

    public void Awake()
    {
        if (!uLink.Network.isServer)
            return;

        GameManager.Instance.OnLevelLoadFinish += OnLevelLoadFinish;
    }

    private void OnLevelLoadFinish()
    {
        // Gathers colliders on the Machines layer within 20 units, then accepts only those built
        // from the same prefab and lying within 0.1 units of this position. The first match gets
        // the recipe lists, and no new instance is created.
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

            networkView.GetComponent<Crafter>().ChangeRecipeLists(RecipeList);
            return;
        }
        NetworkInstantiateConfig instantiateConfig = Prefab.GetComponent<NetworkInstantiateConfig>();
        GameObject instance = HNetworkManager.Instance.NetInstantiate(instantiateConfig, transform.position, transform.rotation, 0, ushort.MaxValue);
        Crafter craft = instance.GetComponent<Crafter>();
        craft.ChangeRecipeLists(RecipeList);

    }
}
