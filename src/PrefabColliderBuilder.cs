/*
 * Supplies colliders by placing an instance of a ColliderPrefab under the item object. It later
 * finds that child by its ColliderPrefab component to destroy or toggle it.
 */
using UnityEngine;

public class PrefabColliderBuilder : ColliderBuilder
{
    public ColliderPrefab ColliderPrefab;

    public override void Setup(GameObject go, ItemDisplayData data)
    {
        ColliderPrefab colPrefab = GameObject.Instantiate(ColliderPrefab);
        colPrefab.transform.SetParent(go.transform);
        // SetParent keeps the world position, so the local position is reset to put the collider
        // at the item's origin.
        colPrefab.transform.localPosition = Vector3.zero;
    }

    public override void Teardown(GameObject go)
    {
        var colPrefab = go.GetComponentInChildren<ColliderPrefab>();
        if (colPrefab == null)
        {
            Debug.LogError("Failed to teardown " + go, go);
            return;
        }
        Object.Destroy(colPrefab.gameObject);
    }

    public override void SetEnabled(GameObject go, bool val)
    {
        var colPrefab = go.GetComponentInChildren<ColliderPrefab>();
        // Toggles the whole child object rather than individual colliders.
        colPrefab.gameObject.SetActive(val);
    }

    public override Bounds GetBounds(GameObject go)
    {
        // Reports a zero-size Bounds at the origin whatever the object holds.
        return new Bounds();
    }
}
