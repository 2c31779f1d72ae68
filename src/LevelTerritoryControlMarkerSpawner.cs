/*
 * On the server after the level loads, finds or creates a stake from StakePrefab and gives its
 * TerritoryControlMarker the territory name, loot tree override and capture bounds. The bounds are
 * scaled by the spawner's x lossy scale, both for the marker and for the editor gizmo. For
 * example, a scale of 2 turns a 1-unit box centred at (0,1,0) into a 2-unit box centred at
 * (0,2,0).
 */
using UnityEngine;

[SDKScript(Full = true)]
public class LevelTerritoryControlMarkerSpawner : HurtMonoBehavior
{
    public GameObject StakePrefab;
    public string TerritoryName;
    public LootTree LootTreeOverride;
    public Bounds CaptureBounds = new Bounds(Vector3.zero, Vector3.one);

    public void Awake()
    {
        if (!uLink.Network.isServer)
            return;

        GameManager.Instance.OnLevelLoadFinish += OnLevelLoadFinish;
    }

    private void OnLevelLoadFinish()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, 20f, (int)LayerMaskManager.Machines);
        foreach (Collider collider in colliders)
        {
            HNetworkView networkView = collider.HNetworkView();
            if (networkView == null)
                continue;

            // There is no distance check here, unlike the other level spawners: the first stake of
            // this prefab found anywhere in the 20-unit sphere is reused.
            if (networkView.SourceConfig.Prefab.gameObject != StakePrefab)
                continue;

            TerritoryControlMarker marker = networkView.GetComponent<TerritoryControlMarker>();

            // Only the x component of lossyScale is used, so a non-uniform scale grows the box
            // evenly on all axes.
            marker.SetData(TerritoryName, LootTreeOverride, new Bounds(CaptureBounds.center * transform.lossyScale.x, CaptureBounds.size * transform.lossyScale.x));
            return;
        }
        NetworkInstantiateConfig networkInstatiateConfig = StakePrefab.GetComponent<NetworkInstantiateConfig>();
        GameObject instance = HNetworkManager.Instance.NetInstantiate(networkInstatiateConfig, transform.position, transform.rotation, 0, ushort.MaxValue);

        TerritoryControlMarker newMarker = instance.GetComponent<TerritoryControlMarker>();

        newMarker.SetData(TerritoryName, LootTreeOverride, new Bounds(CaptureBounds.center * transform.lossyScale.x, CaptureBounds.size * transform.lossyScale.x));

    }
    private void OnDrawGizmosSelected()
    {
        float scaleX = transform.lossyScale.x;
        Bounds scaledBounds = new Bounds(CaptureBounds.center * scaleX, CaptureBounds.size * scaleX);
        Gizmos.color = Color.yellow;
        // The cube is drawn axis-aligned at the spawner position plus the scaled centre; the
        // spawner's rotation is ignored.
        Gizmos.DrawWireCube(transform.position + scaledBounds.center, scaledBounds.size);
    }
}
