/*
 * Fits a BoxCollider on the object to the bounds of the data's render mesh, and later removes,
 * toggles or reports that collider.
 */
using UnityEngine;

public class AutoBoxColliderBuilder : ColliderBuilder
{
    public override void Setup(GameObject go, ItemDisplayData data)
    {
        if (data.RenderMesh == null)
        {
            Debug.LogError("Data doesn't have a render mesh!");
            // With no mesh, Setup adds no collider, so the other methods have nothing of their own
            // to act on.
            return;
        }

        var col = go.GetOrAddComponent<BoxCollider>();
        col.size = data.RenderMesh.bounds.size;
        col.center = data.RenderMesh.bounds.center;
    }

    public override void Teardown(GameObject go)
    {
        var col = go.GetComponent<BoxCollider>();
        if (col)
        {
            Object.Destroy(col);
        }
    }

    public override void SetEnabled(GameObject go, bool val)
    {
        BoxCollider col = go.GetComponent<BoxCollider>();
        if (col)
        {
            col.enabled = val;
        }
    }

    public override Bounds GetBounds(GameObject go)
    {
        BoxCollider col = go.GetComponent<BoxCollider>();
        if (col)
        {
            return col.bounds;
        }
        // With no collider, the result is a zero-size Bounds at the origin.
        return new Bounds();
    }
}
